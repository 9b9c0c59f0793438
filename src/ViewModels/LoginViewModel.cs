/*
 * Drives the login window. The constructor loads the saved user and settings, and an auto-login
 * starts login as soon as the view loads. login hides the window, shows a progress window and
 * queues a network login on the shared scheduler. On success its callback fills the shared
 * UserInfoManager and queues a download-ini job, which initializes the download server and game
 * list and finally calls loginSuccessUIUpdata to open the main window. Any failed step closes the
 * progress window and shows the login window again.
 */
namespace seldanix.ViewModels
{
    using Caliburn.Micro;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Windows;
    using Configuration;
    using System.Net;
    using System.Threading.Tasks;
    using System.Web;
    using seldanix.Framework;
    using Views;
    using Qiniu.Conf;
    using seldanix.Service;
    using System.Management;
    using System.Dynamic;
    using seldanix.Properties;
    [Export(typeof(IShell))]
    class LoginViewModel : Screen, IShell
    {
        //Global Var
        readonly IWindowManager windowManager;
        public UserInfoManager userInfoManager { get; set; }
        User user = null;
        bool autoLogin;
        bool rememberKey;

        string userName;
        string userPassword;
        bool loginResult;
        ProcessViewModel processViewModel = null;
        Window thisWindow;
        /// <summary>
        /// These are static copies read once from the application settings when the class is first
        /// used.
        /// </summary>
        public static string m_mainPageUrl = Settings.Default.mainPageUrl;
        public static string m_railsServerUri = Settings.Default.railsServerUrl;
        /// <summary>
        /// This is the URI whose cookies are copied from the HTTP client into the browser cookie
        /// store after login.
        /// </summary>
        string cookieUrl = Settings.Default.mainPageUrl;

        //Binding property
        public string VersionText { get; set; }

        /// <summary>
        /// Each bound property raises Caliburn's NotifyOfPropertyChange, so the view refreshes when
        /// the code assigns it.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }
        public string UserPassword
        {
            get { return userPassword; }
            set
            {
                userPassword = value;
                NotifyOfPropertyChange(() => UserPassword);
            }
        }
        public bool RememberKey
        {
            get { return rememberKey; }
            set
            {
                rememberKey = value;
                NotifyOfPropertyChange(() => RememberKey);
            }
        }
        public bool AutoLogin
        {
            get { return autoLogin; }
            set
            {
                autoLogin = value;
                NotifyOfPropertyChange(() => AutoLogin);
            }
        }

       
        [ImportingConstructor]
        public LoginViewModel(IWindowManager _windowManager)
        {
            DisplayName = "Login";

            // This is the client singleton's manager, so values written after login are visible to
            // other code that reads it through Client.
            userInfoManager = Client.getInstance().userInfoManager;

            this.windowManager = _windowManager;

            ClientVersion clientVersion = Client.getInstance().getLocalVersion();
            VersionText = "v" + clientVersion.ToString();

            // This runs in the constructor, so AutoLogin is already set when OnViewLoaded checks
            // it.
            loginUserDataInit();

            Config.ACCESS_KEY = "YOUR_QINIU_ACCESS_KEY";
            Config.SECRET_KEY = "YOUR_QINIU_SECRET_KEY";
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            if (AutoLogin)
            {
                login();
            }
        }
        public void login()
        {
            try
            {
                thisWindow = (Window)GetView();

                // The window is shown first only when the autoLogin setting is on. In every case
                // it ends hidden while the progress window is up.
                if (Settings.Default.autoLogin)
                {
                    thisWindow.Show();
                }
                thisWindow.Hide();

                // Caliburn's window manager applies these properties to the created window, so the
                // progress window is owned by the login window.
                dynamic settings = new ExpandoObject();
                settings.Owner = thisWindow;

                processViewModel = new ProcessViewModel();
                processViewModel.Title = "盒子游戏登陆中...";
                windowManager.ShowWindow(processViewModel, null, settings);


                NetworkSheduler sheduler = App.httpSheduler;
                // The job returns the manager built by HttpClient.Login. The callback copies its
                // fields into the shared userInfoManager.
                Func<UserInfoManager> job = () =>
                {
                    return HttpClient.getInstance().Login(UserName, UserPassword);
                };

                Action<Task<UserInfoManager>> callBack = (Task<UserInfoManager> operation) =>
                {
                    // operation.Exception is an AggregateException, and only the first inner
                    // exception's message is shown.
                    if (operation.Exception != null)
                    {
                        loginFaultUIUpdata();
                        Microsoft.Windows.Controls.MessageBox.Show(operation.Exception.InnerExceptions[0].Message, "盒子游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

    
                    // Cookies are copied before any further requests, so pages at the main page
                    // URL share the HTTP client's session.
                    copyCookieFromClientToBrowser();
          
                    userInfoManager.acountIDForStore = operation.Result.acountIDForStore;
                    userInfoManager.loginName = UserName;
                    userInfoManager.loginKey = UserPassword;
                    userInfoManager.smallAvatarAdress = operation.Result.smallAvatarAdress;
                    userInfoManager.middleAvatarAdress = operation.Result.middleAvatarAdress;
                    userInfoManager.bigAvatarAdress = operation.Result.bigAvatarAdress;

                    // The ini download is queued only after a successful login. Its callback runs
                    // initGameList with loginSuccessUIUpdata as the completion step.
                    App.httpSheduler.EnqueueNetworkJob(
                        () => { HttpClient.getInstance().getDownloadIni(); },
                        (Task iniOperation) => {
                            if (iniOperation.Exception != null)
                            {
                                loginFaultUIUpdata();
                                Microsoft.Windows.Controls.MessageBox.Show(iniOperation.Exception.InnerExceptions[0].Message, "盒子游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            // Convert.ToUInt32 throws if the account ID cannot be represented as
                            // an unsigned 32-bit value.
                            DownloadServer.getInstance().downloadSeverInit(UserDir.downloadDir.FullName,Convert.ToUInt32(userInfoManager.acountIDForStore), userInfoManager.loginName);
                            Client.getInstance().initGameList(loginSuccessUIUpdata);
                        });

                    // These two lines run right after the ini job is queued, without waiting for
                    // it, so the progress window closes while that job may still be pending.
                    userInfoManager.getAvatarFromWeb();

                    processViewModel.TryClose();
                };

                sheduler.EnqueueNetworkJob<UserInfoManager>(job, callBack);

            }
            catch (Exception ex)
            {
                ErrorSevice.HandleException(ex);
            }
        }
        private void copyCookieFromClientToBrowser()
        {
            CookieCollection cookiesCol = HttpClient.getInstance().CookieContainer.GetCookies(new Uri(cookieUrl));
            foreach (Cookie cook in cookiesCol)
            {
                // Each cookie the HTTP client holds for cookieUrl is passed to
                // CookieHelper.InternetSetCookie under that same URL.
                CookieHelper.InternetSetCookie(cookieUrl, cook.Name, cook.Value);
            }
        }
        private void loginUserDataInit()
        {
            user = UserSettingFile.readFile();

            UserName = user.UserName;
            UserPassword = user.UserPassword;

            userInfoManager.loginName = user.UserName;

            // With no saved user name, both flags are forced off whatever the stored settings say.
            // This also stops OnViewLoaded from auto-logging in.
            if (userName == "")
            {
                RememberKey = false;
                AutoLogin = false;
            }
            else
            {
                RememberKey = Settings.Default.rememberKey;
                AutoLogin = Settings.Default.autoLogin;
            }
        }
        private void loginSuccessUIUpdata()
        {
            // The main view model is resolved from IoC and initialized before it is shown. GetView
            // below depends on the window already existing.
            MainViewModel viewModel = IoC.Get<IMainWindow>() as MainViewModel;
            viewModel.InitIoC();
            windowManager.ShowWindow(viewModel);

            MainView view = viewModel.GetView() as MainView;              
            view.tb.Visibility = Visibility.Visible;                            //This is our First Page,Visiliable

            Client.getInstance().initDownloadGame();

            Client.getInstance().updateLocalGamelist();

            UerActionLog.WriteUserActionLog(new UserAction(ActionType.ACTION_CLIENT_LOGIN, this));
            // The login window stays hidden rather than closed, so ReLogin can show it again.
            thisWindow.Hide();

            App.loginSuccess = true;
            Pipe.PipeManager.GetInstance().serverConnected();

            Client.getInstance().uploadErrorlog(null);
            Client.getInstance().initClientData();
            Client.getInstance().handleRequest();
            Client.getInstance().uploadUserAction();

            // User data is saved last, only on the success path, so a failed login never
            // overwrites the stored credentials.
            saveUserData();
        }
        private void loginFaultUIUpdata()
        {
            processViewModel.TryClose();
            thisWindow.Show();
        }

        /// <summary>
        /// thisWindow is assigned only inside login, so this needs login to have run first.
        /// </summary>
        public void ReLogin()
        {
            thisWindow.Show();
        }
        private void saveUserData()
        {
            try
            {
                user.UserName = UserName;
                
                string pwd = "";
                // The password is stored DES-encrypted only if remembering or auto-login is
                // chosen. Otherwise an empty string replaces any saved one.
                if (RememberKey || AutoLogin)
                {
                    pwd = MemoryPassword.EncryptDES(UserPassword);
                }
                else
                {
                    pwd = "";
                }
                Settings.Default.rememberKey = RememberKey;
                Settings.Default.autoLogin = AutoLogin;
                Settings.Default.Save();
                user.UserPassword = pwd;

                UserSettingFile.saveFile(user);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteErrorLog(ex);
            }


        }

        public void reg()
        {
            // Process.Start opens this URL with the system's default handler for it.
            Process.Start(Settings.Default.railsServerUrl + "/accounts/sign_up");
        }

        public void forgetKey()
        {
            Process.Start(Settings.Default.railsServerUrl + "/accounts/password/new");
        }
    }
}
