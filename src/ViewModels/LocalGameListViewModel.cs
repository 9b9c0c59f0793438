using Caliburn.Micro;
using seldanix.Framework;

namespace seldanix.ViewModels
{
    class LocalGameListViewModel : Screen, IGameWorkSpace
    {
        public LocalGameListViewModel()
        {
        }
    }
}
