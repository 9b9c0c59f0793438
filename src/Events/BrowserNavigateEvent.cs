using System;

namespace seldanix.Events
{
    /// <summary>
    /// Published by the browser page after each navigation it did not get from the history.
    /// </summary>
    class BrowserNavigateEvent
    {
        public Uri address;

        public BrowserNavigateEvent(Uri _address)
        {
            this.address = _address;
        }
    }

    /// <summary>
    /// Asks the browser page to show an address; OtherType marks a move through the history.
    /// </summary>
    class BrowserNavigaetRequestEvent
    {
        public string address;
        public NavType navType;

        public BrowserNavigaetRequestEvent(string _address, NavType _navType)
        {
            this.address = _address;
            this.navType = _navType;
        }
    }
}
