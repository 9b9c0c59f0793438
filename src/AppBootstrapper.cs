using Caliburn.Micro;
using seldanix.Framework;

namespace seldanix
{
    /// <summary>
    /// Builds the MEF container (window manager, event aggregator, the exported view models) and
    /// shows the login window (IShell) at start-up. App.xaml creates it as a resource.
    /// </summary>
    public class AppBootstrapper : Bootstrapper<IShell>
    {
    }
}
