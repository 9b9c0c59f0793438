/*
 * Keeps back and forward history for a Frame that shows either page objects or one shared
 * WebBrowser. A non-Uri address is recorded as soon as navigate is called. A Uri is recorded only
 * when the browser raises Navigated, so any browser navigation that arrives while m_NavType is
 * CommonType is recorded too. GoBack and GoForward move entries between the two stacks and replay
 * the new current entry through operatorNavigate, and m_NavType keeps that replay out of the
 * history. The current entry lives in m_nowNode, outside both stacks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Collections;

namespace seldanix
{
    /// <summary>
    /// One history entry: an address, either a Uri or a page object for the Frame, and its page
    /// type, whose integer value is also used as the list box index.
    /// </summary>
    class AddressNote
    {//保存前一步和当前步的页面地址
        public object address;
        public PageType pageType;
        public AddressNote(object _address,PageType _pageType)
        {
            this.address = _address;
            this.pageType = _pageType;
        }
    }

    class History
    {
        private PageType m_tempPageType;
        private Stack<AddressNote> backStack { get; set; }
        private Stack<AddressNote> forwardStack { get; set; }
        private Frame m_frame;
        private WebBrowser m_webbrowser;
        private ListBox m_listbox;
        //记录当前网页类型，区分当前页是否需要入栈记录
        private NavType m_NavType;
        public AddressNote m_nowNode { get; set; }
        public AddressNote tempNode { get; set; }

        public History(Frame frame, WebBrowser webbrowser, ListBox listbox)
        {
            this.backStack = new Stack<AddressNote>();
            this.forwardStack = new Stack<AddressNote>();
            this.m_frame = frame;
            // Starts with a null address, so the first addHistory has nothing to push onto the
            // back stack.
            this.m_nowNode = new AddressNote(null, PageType.NullPage);
            this.m_webbrowser = webbrowser;
            this.m_listbox = listbox;
            this.m_NavType = NavType.CommonType;
            this.m_webbrowser.Navigated += m_webbrowser_Navigated;
        }

        public bool GoBack()
        {//后退
            if (CanGoback())
            {
                // Marks the next browser Navigated event as a history move so it is not recorded
                // again; the handler resets the flag, or operatorNavigate does for a non-web entry.
                this.m_NavType = NavType.OtherType;
                this.forwardStack.Push(this.m_nowNode);
                this.m_nowNode = this.backStack.Pop();
                operatorNavigate(this.forwardStack.Peek());
                return true;
            }
            return false;
        }

        public bool GoForward()
        {//前进
            if (CanGoForward())
            {
                this.m_NavType = NavType.OtherType;
                this.backStack.Push(this.m_nowNode);
                this.m_nowNode = this.forwardStack.Pop();
                operatorNavigate(this.backStack.Peek());
                return true;
            }
            return false;
        }

        public void navigate(AddressNote addressNote)
        {//跳转
            object address = addressNote.address;
            // Stored for addHistory, which for a Uri runs later from the Navigated handler and
            // takes the page type from here.
            this.m_tempPageType = addressNote.pageType;
            if (address is Uri)
            {
                // The browser has to be placed in the Frame only when the Frame does not already
                // show it; in both cases the history entry waits for Navigated.
                if (this.m_frame.Content is WebBrowser)
                {
                    this.m_webbrowser.Navigate((Uri)address);
                }
                else
                {
                    this.m_webbrowser.Navigate((Uri)address);
                    this.m_frame.Navigate(this.m_webbrowser);
                }
            }
            else
            {
                addHistory(address);
                this.m_frame.Navigate(address);
            }

        }

        private void operatorNavigate(AddressNote previousNode)
        {
            // Keeps the list box in step with the entry, which relies on PageType values matching
            // list box item positions.
            this.m_listbox.SelectedIndex = (int)this.m_nowNode.pageType;
           
            if (this.m_nowNode.address is Uri)
            {
                // The browser has to be put back into the Frame only if the entry being left was
                // not a Uri.
                if (previousNode.address is Uri)
                {
                    this.m_webbrowser.Navigate((Uri)this.m_nowNode.address);
                }
                else
                {
                    this.m_webbrowser.Navigate((Uri)this.m_nowNode.address);
                    this.m_frame.Navigate(this.m_webbrowser);
                }
            }
            else
            {
                // No browser navigation follows, so no Navigated event will reset the flag.
                this.m_NavType = NavType.CommonType;
                this.m_frame.Navigate(this.m_nowNode.address);
            }
        }

        private void m_webbrowser_Navigated(Object o, NavigationEventArgs e)
        {//此处处理非浏览器的URI栈的出入栈操作
            if (this.m_NavType == NavType.CommonType)
            {//如普通跳转
                // Example: from page A, navigating to Uri U ends here, which pushes A onto the
                // back stack and makes U current.
                addHistory(e.Uri);
            }
            else
            {
                this.m_NavType = NavType.CommonType;
            }
        }


        public void addHistory(object address)
        {//存储历史
            if (this.m_nowNode.address != null)
            {
                // Pushes a copy, because m_nowNode is then changed in place and would otherwise
                // alter the stacked entry too.
                this.backStack.Push(new AddressNote(this.m_nowNode.address, this.m_nowNode.pageType));
            }
            this.m_nowNode.address = address;
            this.m_nowNode.pageType = this.m_tempPageType;            
            // Any new entry discards the forward entries.
            this.forwardStack.Clear();
        }
        public bool CanGoback()
        {
            if (this.backStack.Count > 0)
            {
                return true;
            }
            return false;
        }

        public bool CanGoForward()
        {
            if (this.forwardStack.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
