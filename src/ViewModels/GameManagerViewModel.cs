/*
 * Conducts the game manager's views, keeping one child view model active at a time: all games,
 * latest games, downloads or local games. It subscribes to the event aggregator, so a
 * NavigateToDownloadView message switches to the downloads view. It also mirrors the download
 * list's count into DownloadNumbers for binding. One game-list view model serves both the
 * all-games and latest-games views, which differ only in the GameListViewEvent published after
 * activation.
 */
using Caliburn.Micro;
using seldanix.Events;
using seldanix.Framework;
using seldanix.Service;

namespace seldanix.ViewModels
{
    class GameManagerViewModel : Conductor<IGameWorkSpace>.Collection.OneActive, IWorkSpace, IHandle<NavigateToDownloadView>
    {
        private int downloadNumbers = 0;
        private int selectedIndex = -1;
        IEventAggregator eventAggregator;
        private GameListViewModel gameListViewModle = null;
        private GameDownloadViewModel gameDownloadViewModel = null;
        private LocalGameListViewModel localGameListViewModel = null;

        public GameManagerViewModel()
        {
            eventAggregator = IoC.Get<IEventAggregator>();
            eventAggregator.Subscribe(this);
            DownloadList downloadList = DownloadServer.getInstance().downloadList;
            // The handler tracks later changes only, so the next line sets the starting count,
            // which no event would report.
            downloadList.CollectionChanged += (sender, e) => DownloadNumbers = downloadList.Count;
            DownloadNumbers = downloadList.Count;
            // Starts with the selection at index 0 and the all-games view active.
            SelectedIndex = 0;
            NavigteAllGameView();

        }

        public int DownloadNumbers
        {
            get
            {
                return downloadNumbers;

            }
            set
            {
                downloadNumbers = value;
                NotifyOfPropertyChange(() => DownloadNumbers);
            }
        }


        public int SelectedIndex
        {
            get
            {
                return selectedIndex;

            }
            set
            {
                selectedIndex = value;
                NotifyOfPropertyChange(() => SelectedIndex);
            }
        }

        /// <summary>
        /// Each child view model is created on first use and reused afterwards, so its state
        /// survives switching views.
        /// </summary>
        public void NavigteAllGameView()
        {
            if (gameListViewModle == null)
            {
                gameListViewModle = new GameListViewModel();
            }
            ActivateItem(gameListViewModle);
            // This is published after activation, telling the shared list view model which set of
            // games to show.
            eventAggregator.Publish(new GameListViewEvent(GameListViewEventType.AllGamesView));

        }

        public void NavigteLatestGameView()
        {
            if (gameListViewModle == null)
            {
                gameListViewModle = new GameListViewModel();
            }
            ActivateItem(gameListViewModle);
            eventAggregator.Publish(new GameListViewEvent(GameListViewEventType.LatestGamesView));
        }

        public void NavigteDownloadView()
        {
            if (gameDownloadViewModel == null)
            {
                gameDownloadViewModel = new GameDownloadViewModel();
            }
            ActivateItem(gameDownloadViewModel);
        }

        public void NavigateLocalGameListView()
        {
            if (localGameListViewModel == null)
            {
                localGameListViewModel = new LocalGameListViewModel();
            }
            ActivateItem(localGameListViewModel);


        }

        #region IHandle<NavigateToDownloadView>成员

        /// <summary>
        /// SelectedIndex moves to 3 along with the switch to the download view, so the bound
        /// selection follows this message-driven navigation.
        /// </summary>
        public void Handle(NavigateToDownloadView message)
        {
            SelectedIndex = 3;
            NavigteDownloadView();
        }

        #endregion
    }
}
