/*
 * Hosts a WebBrowser control and links it to the event aggregator. Navigation requests arriving as
 * BrowserNavigaetRequestEvent are carried out on the control, and completed navigations are
 * published as BrowserNavigateEvent. A request that arrives before the view has loaded is held and
 * navigated once the control is available.
 */
using seldanix.Events;
using seldanix.Framework;
using seldanix.Views;
using Caliburn.Micro;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace seldanix.ViewModels
{
    class WebBrowserViewModel : Screen, IWorkSpace, IHandle<BrowserNavigaetRequestEvent>
    {
        private WebBrowser webBrowser;
        private IEventAggregator eventAggregator;
        private string waitForNavigateAddress = null;
        /// <summary>
        /// Holds the type of the last handled request until the next Navigated event, which resets
        /// it to CommonType.
        /// </summary>
        private NavType navType = NavType.CommonType;
        public WebBrowserViewModel()
        {
            eventAggregator = IoC.Get<IEventAggregator>();
            eventAggregator.Subscribe(this);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            WebBrowserView wbv = view as WebBrowserView;
            webBrowser = wbv.webBrowser;
            webBrowser.Navigated += webbrowser_Navigated;
            if (waitForNavigateAddress != null)
            {
                webBrowser.Navigate(waitForNavigateAddress);
                waitForNavigateAddress = null;
            }
        }



        void webbrowser_Navigated(object o, NavigationEventArgs e)
        {
            // Only CommonType navigations are published; any other type suppresses exactly one
            // event.
            if (navType == NavType.CommonType)
                eventAggregator.Publish(new BrowserNavigateEvent(e.Uri));
            else
                navType = NavType.CommonType;
        }

        public void Handle(BrowserNavigaetRequestEvent message)
        {
            if (webBrowser == null)
            {
                // Only the latest early address is kept.
                waitForNavigateAddress = message.address;
            }
            else
            {
                navType = message.navType;
                webBrowser.Navigate(message.address);
            }
        }
    }
}
