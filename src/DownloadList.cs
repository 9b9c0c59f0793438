/*
 * An observable collection of Game items that adds no behavior of its own.
 */
namespace seldanix
{
    class DownloadList : System.Collections.ObjectModel.ObservableCollection<Game>
    {
        public DownloadList()
        {
            
        }
    }
}
