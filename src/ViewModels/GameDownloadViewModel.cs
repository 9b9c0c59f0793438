using Caliburn.Micro;
using seldanix.Framework;

namespace seldanix.ViewModels
{
    class GameDownloadViewModel : Screen, IGameWorkSpace
    {
        public GameDownloadViewModel()
        {
        }
    }
}
