using System;
using Xunit;

namespace seldanix.Tests
{
    [Collection("store")]
    public class MainWindowTests
    {
        private readonly StoreServerFixture fixture;

        public MainWindowTests(StoreServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void HistoryGoesBackAndForwardAcrossTabsAndStaysAtTheEnds()
        {
            // As MainViewModel records them: the store page from the browser, then the game manager tab.
            var store = new AddressNote(new Uri("http://127.0.0.1:18090/"), PageType.StorePage);
            var manager = new AddressNote(new object(), PageType.GameManagerPage);
            var history = new NavigateHistory();
            history.add(store);
            history.add(manager);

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
            history.add(news);

            history.goForward();
            Assert.Same(news, history.nowPath);
            history.goBack();
            Assert.Same(store, history.nowPath);
        }

        [Fact]
        public void OnlyLaunchUrlsAfterEntryZeroAreRequests()
        {
            var args = new[] { "velbevia://launch/101", "velbevia://launch/102/", "--minimized", "VELBEVIA://launch/103", "velbevia://launch/" };

            Assert.Equal(new[] { "102", "103" }, Client.launchGameIds(args));
        }

        [Fact]
        public void SearchPageListsMatchingGamesByEitherName()
        {
            using (var http = new System.Net.Http.HttpClient())
            {
                // As MainViewModel.searchOperate builds it: new Uri(mainPageUrl) + "/search/node/" gives "//search".
                string page = http.GetStringAsync(new Uri(fixture.Server.BaseUrl) + "/search/node/" + Uri.EscapeDataString("starvoyage")).Result;

                Assert.Contains("href=\"/game/101\"", page);
                Assert.Contains("href=\"/game/201\"", page);
                Assert.DoesNotContain("/game/102", page);
                Assert.Contains("href=\"/game/102\"", http.GetStringAsync(fixture.Server.BaseUrl + "/search/node/" + Uri.EscapeDataString("河畔")).Result);
            }
        }
    }
}
