using Caliburn.Micro;
using seldanix.Framework;
using seldanix.Service;

namespace seldanix.ViewModels
{
    class GameDownloadViewModel : Screen, IGameWorkSpace
    {
        public GameDownloadViewModel()
        {
        }

        /// <summary>
        /// The downloads, the same list that DownloadServer keeps.
        /// </summary>
        public DownloadList DownloadGameList
        {
            get
            {
                return DownloadServer.getInstance().downloadList;
            }
        }
    }
}
