/*
 * Tests the main window's navigation history and the parsing of launch arguments. NavigateHistory
 * keeps AddressNote entries and a current one: goBack and goForward stop at the first and last
 * entries, and adding after going back drops the entries ahead. The MainViewModel test checks that
 * back and forward do nothing before any page is recorded, and stops the pipe Server in finally so
 * a later test in the collection does not find it running.
 */
using System;
using System.Reflection;
using seldanix.GameComm;
using seldanix.ViewModels;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class MainWindowTests
    {
        /// <summary>
        /// The fixture is taken only so the store server is up; it is not used otherwise.
        /// </summary>
        public MainWindowTests(StoreServerFixture fixture)
        {
        }

        [Fact]
        public void HistoryGoesBackAndForwardAcrossTabsAndStaysAtTheEnds()
        {
            // As MainViewModel records them: the store page from the browser, then the game manager tab.
            var store = new AddressNote(new Uri("http://127.0.0.1:18090/"), PageType.StorePage);
            // The game manager page has no URL, so any object serves as its address.
            var manager = new AddressNote(new object(), PageType.GameManagerPage);
            var history = new NavigateHistory();
            history.add(store);
            history.add(manager);

            // After two adds the current entry is manager; one back reaches store, a second back
            // stays there, one forward returns to manager and a second forward stays there.
            history.goBack();
            Assert.Same(store, history.nowPath);
            history.goBack();
            Assert.Same(store, history.nowPath);
            history.goForward();
            Assert.Same(manager, history.nowPath);
            history.goForward();
            Assert.Same(manager, history.nowPath);
        }

        [Fact]
        public void NewPageAfterGoingBackDropsTheForwardEntry()
        {
            var store = new AddressNote(new Uri("http://127.0.0.1:18090/"), PageType.StorePage);
            var cart = new AddressNote(new Uri("http://127.0.0.1:18090/cart"), PageType.StorePage);
            var news = new AddressNote(new Uri("http://127.0.0.1:18090/news"), PageType.NewsPage);
            var history = new NavigateHistory();
            history.add(store);
            history.add(cart);
            history.goBack();
            // Trace: [store, cart] with cart current, back to store, then adding news discards
            // cart, giving [store, news].
            history.add(news);

            history.goForward();
            Assert.Same(news, history.nowPath);
            history.goBack();
            Assert.Same(store, history.nowPath);
        }

        [Fact]
        public void BackOrForwardBeforeTheFirstPageHasLoadedChangesNothing()
        {
            // The window as InitIoC leaves it until the browser reports the store page as loaded.
            var main = new MainViewModel { history = new NavigateHistory() };
            try
            {
                main.GoBack();
                main.GoFarward();

                // The selected tab stays at the first one.
                Assert.Equal(0, main.SelectedIndex);
                // A set flag would make the next tab click open nothing.
                Assert.False((bool)typeof(MainViewModel).GetField("isUiUpdate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main));
            }
            finally
            {
                Server.GetInstance().Stop();
            }
        }

        [Fact]
        public void OnlyLaunchUrlsAfterEntryZeroAreRequests()
        {
            // Entry zero is ignored even though it is a launch URL; "102/" loses its trailing
            // slash, the scheme matches in any case, "--minimized" is not a launch URL and a
            // launch URL with no id yields nothing, leaving 102 and 103.
            var args = new[] { "velbevia://launch/101", "velbevia://launch/102/", "--minimized", "VELBEVIA://launch/103", "velbevia://launch/" };

            Assert.Equal(new[] { "102", "103" }, Client.launchGameIds(args));
        }
    }
}
