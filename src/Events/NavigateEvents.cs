/*
 * Message types published on the event aggregator to request navigation: one carries no data, and
 * the other carries an address and a page type.
 */
namespace seldanix.Events
{
    class NavigateToDownloadView
    {
        public NavigateToDownloadView()
        {

        }
    }

    class NavigateEvent
    {
        public string address;
        public PageType pageType;

        public NavigateEvent(string _address, PageType _pageType)
        {
            address = _address;
            pageType = _pageType;
        }
    }

}
