/*
 * Runs the main window through its tab index: 0 is the store, 1 the game manager and 2 the news.
 * One browser view model and one game manager view model take turns as the conductor's active
 * item, and the aggregator events it handles open dialogs owned by the main window. Pages go into
 * a NavigateHistory that GoBack and GoFarward replay through navigate. Code that moves the tab
 * sets isUiUpdate first, and the next Navigte method call then only clears the flag instead of
 * navigating. InitIoC has to run before any navigation, because it supplies the event aggregator,
 * window manager and history, and the Server singleton started in the constructor is stopped in
 * close.
 */
using Caliburn.Micro;
using System;
using seldanix.Framework;
using seldanix.Events;
using seldanix.GameComm;
using seldanix.Service;
using seldanix.Models;
using seldanix.Properties;
using System.Windows;
using Microsoft.Windows.Controls;
using seldanix.Views;

namespace seldanix.ViewModels
{
    /// <summary>
    /// 管理UI的视图模型
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IMainWindow))]
    class MainViewModel : Conductor<IWorkSpace>.Collection.OneActive
        , IMainWindow, IHandle<BrowserNavigateEvent>, IHandle<ShowProcessWindowEvent>, IHandle<ShowMainViewEvent>
        , IHandle<NavigateEvent>, IHandle<ShowRegistSerialViewEvent>, IHandle<ShowSerialViewEvent>,
        IHandle<BackupRecoverEvent>, IHandle<UploadDownloadEvent>
    {
        public UserInfoManager userInfoManager { get; set; }
        /// <summary>
        /// Login name of the current user, copied from the user info manager in InitIoC and
        /// announced so the view refreshes.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Each InitIoC call replaces it with an empty history.
        /// </summary>
        public NavigateHistory history { get; set; }  
      
        /// <summary>
        /// The field is seeded at -1 and then set to 0 through the property, which raises a change
        /// notification for the store tab; a malformed URL setting makes a Uri constructor throw
        /// here.
        /// </summary>
        public MainViewModel()
        {  
            selectedIndex = -1;
            DisplayName = "Zallavex";
            m_mainUri = new Uri(Settings.Default.mainPageUrl);
            railsUri = new Uri(Settings.Default.railsServerUrl);
            m_forumUri = new Uri(Settings.Default.forumUrl);
            SelectedIndex = 0;
            Server.GetInstance().Start();
            
        }

        private ProcessViewModel processViewModel;
        private IEventAggregator eventAggregator;
        private IWindowManager windowManager;
        private WebBrowserViewModel webBrowserViewModel;
        private GameManagerViewModel gameManagerViewModel;
        /// <summary>
        /// Tab index, 0 store, 1 game manager, 2 news as the setUiTo methods use it; navigate and
        /// the NavigateEvent handler compare it with PageType values cast to int.
        /// </summary>
        private int selectedIndex ;

        /// <summary>
        /// 依赖对象的初始化
        /// </summary>
        public void InitIoC()
        {
            this.eventAggregator = IoC.Get<IEventAggregator>();
            this.eventAggregator.Subscribe(this);
            this.windowManager = IoC.Get<IWindowManager>();
            userInfoManager = Client.getInstance().userInfoManager;
            ID = userInfoManager.loginName;
            NotifyOfPropertyChange(() => ID);
            history = new NavigateHistory();
            this.NavigteStoreView();
            // At a relogin the tab strip still shows the tab of the logout.
            setUiToStoreView();
        }

        public  int  SelectedIndex
        {
            get { return selectedIndex; }
            // Raises the notification on every set, even when the value is unchanged.
            set 
              { 
                  selectedIndex = value;
                  NotifyOfPropertyChange(() => SelectedIndex);
                  
              }
        }

      //导航控制区域
        private Uri m_mainUri ;
        private Uri railsUri;
        private Uri m_forumUri;
        /// <summary>
        /// One-shot flag: set just before code changes SelectedIndex, and the next
        /// NavigteStoreView, NavigteGameManagerView or NavigteNewsView call resets it and skips its
        /// own navigation.
        /// </summary>
        private bool isUiUpdate = false;


        /// <summary>
        /// Moves the history cursor one step back, then shows whichever entry is now current
        /// through navigate.
        /// </summary>
        public void GoBack()
        {
            history.goBack();
            navigate(history.nowPath);
        }

        public void GoFarward()
        {
            history.goForward();
            navigate(history.nowPath);
        }


        /// <summary>
        /// Each setUiTo method raises the flag only when the index really changes, because an
        /// unchanged tab selects nothing that would clear it again.
        /// </summary>
        private void setUiToStoreView()
        {
            if (this.SelectedIndex != 0)
            {
                isUiUpdate = true;
                SelectedIndex = 0;
            }
        }
        private void setUiToGameManageView()
        {
            if (this.SelectedIndex != 1)
            {
                isUiUpdate = true;
                SelectedIndex = 1; 
            }
        }
        private void setUiToNewsView()
        {
            if (this.SelectedIndex != 2)
            {
                isUiUpdate = true;
                SelectedIndex = 2;
            }
             
        }
        /// <summary>
        /// A Uri address is a web page and is loaded again in the browser view model; any other
        /// address, such as the view model stored by NavigteGameManagerView, brings back the game
        /// manager view.
        /// </summary>
        private void navigate(AddressNote nowAddressNote)
        {
            // Before the first page has loaded, the history holds only its start entry, which is no page.
            if (nowAddressNote.pageType == PageType.NullPage)
                return;
            if (nowAddressNote.address is Uri)
            {  
                base.ActivateItem(webBrowserViewModel); 
                // Published with NavType.OtherType, while fresh navigations use
                // NavType.CommonType.
                eventAggregator.Publish(new BrowserNavigaetRequestEvent(nowAddressNote.address.ToString(), NavType.OtherType));

            }
            else
            {
                base.ActivateItem(gameManagerViewModel); 
            } 
            // Only a changed tab selects an item, whose Navigte method then clears the flag.
            isUiUpdate = this.SelectedIndex != (int)nowAddressNote.pageType;
            SelectedIndex = (int)nowAddressNote.pageType;

        }

        public void GoToCart()
        {
             // Goes through the NavigateEvent handler, which selects the store tab and loads the
             // main page URI's string followed by /cart.
             Handle(new NavigateEvent(m_mainUri  + "/cart", PageType.StorePage));
        }
        public void keydown(object sender, System.Windows.Input.KeyEventArgs e)
        { 
            // Only Enter starts a search; the sender has to be a WatermarkTextBox or the cast
            // throws.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                searchOperate(((Microsoft.Windows.Controls.WatermarkTextBox)sender).Text);
            }
        }

        public void searchOperate(string text)
        {
            // The text is appended exactly as typed: for abc the address is the main page URI
            // string plus /search/node/abc.
            Handle(new NavigateEvent(m_mainUri + "/search/node/" + text, PageType.StorePage));
        }
            
        /// <summary>
        /// 导航到游戏商城页面
        /// </summary>
        public void NavigteStoreView()
        {
            // The shared browser view model is created on first use. No history entry is added
            // here; in this class, pages enter the history only through
            // Handle(BrowserNavigateEvent) and NavigteGameManagerView.
            if (!isUiUpdate)
            {
                if (webBrowserViewModel == null)
                    webBrowserViewModel = new WebBrowserViewModel();

                this.ActivateItem(webBrowserViewModel);
                eventAggregator.Publish(new BrowserNavigaetRequestEvent(m_mainUri.ToString(), NavType.CommonType));
            }
            else
            {
                isUiUpdate = false;
            }
           
        }
        /// <summary>
        /// 导航到游戏管理页面
        /// </summary>
        public void NavigteGameManagerView()
        {
            try
            {
                if (!isUiUpdate)
                {
                    if (gameManagerViewModel == null)
                        gameManagerViewModel = new GameManagerViewModel();
                    this.ActivateItem(gameManagerViewModel);
                    // The view model itself is stored as the address, and navigate treats any
                    // address that is not a Uri as the game manager page.
                    history.add(new AddressNote(gameManagerViewModel,PageType.GameManagerPage ));
                    Client.getInstance().updateGameList();
                }
                else
                {
                    isUiUpdate = false;
                }

            }
            catch (Exception e)
            {
              // A failure while creating, activating or refreshing the list is written to the
              // exception file and does not reach the UI.
              ErrorSevice.WirteExceptionToFile(e);
            }
            
            
        }
        /// <summary>
        /// 导航到游戏新闻
        /// </summary>
        public void NavigteNewsView()
        {
            if (!isUiUpdate)
            {
                if (webBrowserViewModel == null)
                    webBrowserViewModel = new WebBrowserViewModel();
                this.ActivateItem(webBrowserViewModel);
                // Same shared browser view model as the store, loading the main page URI string
                // followed by /news.
                eventAggregator.Publish(new BrowserNavigaetRequestEvent(m_mainUri + "/news", NavType.CommonType));
            }
            else
            {
                isUiUpdate = false;
            }

        }

        /// <summary>
        /// 处理浏览器导航事件
        /// </summary>
        /// <param name="message"></param>
        public void Handle(BrowserNavigateEvent message)
        {
            // Null addresses are ignored. The page type comes from the tab selected when the event
            // arrives, so SelectedIndex must already match the page.
            if (message.address != null)
                history.add(new AddressNote(message.address, (PageType)(this.SelectedIndex)));
        }
        /// <summary>
        /// 处理进度窗口
        /// </summary>
        /// <param name="message"></param>
        public void Handle(ShowProcessWindowEvent message)
        {
            // A single ProcessViewModel is reused for every show, titled from the event and owned
            // by the main window. A hide request closes it only if it was ever created.
            if (message.isShow)
            {
                if (processViewModel == null)
                    processViewModel = new ProcessViewModel();
                dynamic settings = new System.Dynamic.ExpandoObject();
                settings.Owner = GetView() as Window;
                processViewModel.Title = message.title;
                windowManager.ShowWindow(processViewModel, null, settings);
            }
            else
            {
                if (processViewModel != null)
                {
                    processViewModel.TryClose();
                }
            }
        }

        /// <summary>
        /// 处理显示主窗口事件
        /// </summary>
        /// <param name="message"></param>
        public void Handle(ShowMainViewEvent message)
        {
            Window w = GetView() as Window;
            // A minimized window is restored before Show and Activate, so a hidden or minimized
            // main window comes to the front.
            if( w.WindowState == WindowState.Minimized)
                w.WindowState = WindowState.Normal;
            w.Show();
            w.Activate();
        }


        /// <summary>
        /// 处理导航事件
        /// </summary>
        /// <param name="message"></param>
        public void Handle(NavigateEvent message)
        {
            // Unlike the Navigte methods this always navigates. The flag is set only when the tab
            // changes, so the next Navigte call is skipped instead of loading its own default
            // page.
            if (webBrowserViewModel == null)
                webBrowserViewModel = new WebBrowserViewModel(); 
            if (this.SelectedIndex != (int)message.pageType)
            {
                isUiUpdate = true;
                this.SelectedIndex = (int)message.pageType;
            }
            
            base.ActivateItem(webBrowserViewModel);
            eventAggregator.Publish(new BrowserNavigaetRequestEvent(message.address, NavType.CommonType));
        }

        /// <summary>
        /// Each dialog handler builds a fresh view model and shows it non-modally, with the main
        /// window as owner.
        /// </summary>
        public void Handle(ShowRegistSerialViewEvent message)
        {
            RegistSerialViewModel registSerialViewModel = new RegistSerialViewModel(message.gameId,message.status);
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Owner = GetView() as Window;
            windowManager.ShowWindow(registSerialViewModel, null, settings);
        }

        public void Handle(ShowSerialViewEvent message)
        {
            SerialViewModel serialViewModel = new SerialViewModel(message.serialList);
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Owner = GetView() as Window;
            windowManager.ShowWindow(serialViewModel, null, settings);
        }
        public void Handle(BackupRecoverEvent message)
        {
            BackupRecoverViewModel brvm = new BackupRecoverViewModel(message.gameName,message.isBackup);
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Owner = GetView() as Window;
            windowManager.ShowWindow(brvm, null, settings);
        }
        public void Handle(UploadDownloadEvent message)
        {
            UploadDownloadViewModel udvm = new UploadDownloadViewModel(message.gameID, message.gameName, message.isUpload, message.savePath);
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.Owner = GetView() as Window;
            windowManager.ShowWindow(udvm, null, settings);
        }
        /// <summary>
        /// 宣告进度窗口已经关闭
        /// </summary>
        private bool isProcessWondowClosed;
        private void processWindow_Closed(object o, EventArgs e)
        {
            isProcessWondowClosed = true;
        }
        #region 状态栏方法区

        /// <summary>
        /// 注册产品 
        /// </summary>
        public void registProduct()
        {
            // Opens the registration dialog with no game id and no status.
            Handle(new ShowRegistSerialViewEvent(null, null));
        }

        /// <summary>
        /// 前往论坛
        /// </summary>
        public void goToForunm()
        {
            // Process.Start hands the URI to the system's default handler.
            System.Diagnostics.Process.Start(m_forumUri.AbsoluteUri);
        }

        /// <summary>
        /// 打开Rails设置页面
        /// </summary>
        public void SetPersonInfo()
        {
            System.Diagnostics.Process.Start(railsUri + "/setting/info");
        }


        public void goToHelp()
        {
            System.Diagnostics.Process.Start(m_mainUri + "/service");
        }
        /// <summary>
        /// 退出当前登录的账户
        /// </summary>
        public void loginOut()
        {
            // Only a Yes answer logs out. Auto-login is switched off and saved so the next start
            // does not log in by itself.
            if (Microsoft.Windows.Controls.MessageBox.Show("是否注销用户？", "杉果游戏", MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes)
            {
                Settings.Default.autoLogin = false;
                Settings.Default.Save();

                 // The download server and the pipe connection are torn down before control goes
                 // back to the login view model.
                 DownloadServer.getInstance().downloadServerDestroy();
                Pipe.PipeManager.GetInstance().serverDisconnected(0);
                // 注销后，再次启动的参数等到重新登录后再处理
                App.loginSuccess = false;
                // Requires the IShell export to be the LoginViewModel, since ReLogin is called on
                // the result of this cast.
                LoginViewModel loginViewModel = (IoC.Get<IShell>()) as LoginViewModel;
                (GetView() as Window).Hide();
                //使托盘icon图标隐藏
                ((GetView() as MainView).tb).Visibility = Visibility.Collapsed;
                loginViewModel.ReLogin();

            }
        }

        /// <summary>
        /// 关闭该mainview窗体
        /// </summary>
        public void close()
        {
             
            // Stops the server started in the constructor before the main view and then the login
            // shell are closed.
            Server.GetInstance().Stop();
             //关闭主view
            this.TryClose();
            //退出整个应用
            LoginViewModel loginViewModel = (IoC.Get<IShell>()) as LoginViewModel;
            loginViewModel.TryClose(); 
        }
         

        #endregion
    }

}
