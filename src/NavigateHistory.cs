using System.Collections.Generic;

namespace seldanix
{
    /// <summary>
    /// Back and forward stacks of the main window's pages. nowPath is the page shown and is kept
    /// on neither stack; with nothing to go to, goBack and goForward leave it as it is.
    /// </summary>
    class NavigateHistory
    {
        private Stack<AddressNote> backStack = new Stack<AddressNote>();
        private Stack<AddressNote> forwardStack = new Stack<AddressNote>();

        public AddressNote nowPath { get; private set; }

        public NavigateHistory()
        {
            nowPath = new AddressNote(null, PageType.NullPage);
        }

        public void add(AddressNote note)
        {
            if (nowPath.pageType != PageType.NullPage)
            {
                backStack.Push(nowPath);
            }
            nowPath = note;
            forwardStack.Clear();
        }

        public void goBack()
        {
            if (backStack.Count > 0)
            {
                forwardStack.Push(nowPath);
                nowPath = backStack.Pop();
            }
        }

        public void goForward()
        {
            if (forwardStack.Count > 0)
            {
                backStack.Push(nowPath);
                nowPath = forwardStack.Pop();
            }
        }
    }
}
