/*
 * View model for the game list. It binds either the full game list or the latest game list from
 * the Client singleton and switches between them when a GameListViewEvent arrives. Selecting an
 * item shows the detail content and initializes that game the first time it is selected. A double
 * click starts the selected game. It subscribes to the event aggregator in its constructor, so it
 * handles events from construction on.
 */
using System;
using Caliburn.Micro;
using seldanix.Events;
using seldanix.Framework;
using Microsoft.Windows.Controls;
using System.Windows.Controls;
using System.Windows;

namespace seldanix.ViewModels
{
    class GameListViewModel:Screen,
        IGameWorkSpace,
        IHandle<GameListViewEvent>
    {
        private IEventAggregator eventAggregator = null;
        private GameList latestGameList = null;
        private GameList allGameList = null;   
        private int selectedIndex = -1;
        private bool contentVisiable = false;
        private BindableCollection<Game> bindingGameList = null;

        public GameListViewModel()
        {
            this.eventAggregator = IoC.Get<IEventAggregator>();
            this.eventAggregator.Subscribe(this); 

            // Both list references are captured once here, so switching views later only swaps
            // between these two collections.
            this.latestGameList = Client.getInstance().getLatestGameList().gameList;
            this.allGameList = Client.getInstance().m_gameList;
            this.BindingGameList = this.allGameList;    

            if (this.BindingGameList.Count == 0)
            {
                Microsoft.Windows.Controls.MessageBox.Show("您还没开始游戏旅程，快去购买心仪的游戏吧！", "游戏中心", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // BindingGameList must be set before this line, since the setter indexes into it.
                // An empty list leaves the index at -1 and the content hidden.
                this.SelectedIndex = 0;
            }

           
        }
        
 #region EventHandler
        public void Handle(GameListViewEvent message)
        {
            switch (message.type)
            {
                case GameListViewEventType.AllGamesView:
                    this.BindingGameList = this.allGameList;
                    break;
                case GameListViewEventType.LatestGamesView:
                    this.BindingGameList = this.latestGameList;
                    break;
                default://什么都不作为
                    break;
            }
        }

 #endregion

        public int SelectedIndex
        {
            set
            {
                this.selectedIndex = value;
                // A negative index means no selection and hides the content. A non-negative index
                // shows the content and looks up the game in the currently bound list.
                if (this.selectedIndex >= 0)
                {
                    this.ContentVisiable = true;
                    Game game = this.BindingGameList[this.selectedIndex];
                    // The flag makes initialization lazy: initAfterSeleted is skipped only once
                    // the game reports itself initialized.
                    if (!game.initFlag)
                    {
                        game.initAfterSeleted();
                    }
                }
                else
                {
                    this.ContentVisiable = false;
                }
                this.NotifyOfPropertyChange(() => this.SelectedIndex);
            }
            get
            {
                return this.selectedIndex;
            }
        }

        public bool ContentVisiable
        {
            set
            {
                this.contentVisiable = value;
                this.NotifyOfPropertyChange(() => this.ContentVisiable);
            }
            get
            {
                return this.contentVisiable;
            }
        }

        public BindableCollection<Game> BindingGameList
        {
            set
            {
                this.bindingGameList = value;
                this.NotifyOfPropertyChange(() => this.BindingGameList);
            }
            get
            {
                return this.bindingGameList;
            }
        }

        public void DoubleClick()
        {
            // With no selection the index is -1, and there is no game to start.
            if (this.selectedIndex < 0)
            {
                return;
            }
            Game game = this.BindingGameList[this.selectedIndex];
            Game.startGame(game); 
        }
           
    
    }
}
