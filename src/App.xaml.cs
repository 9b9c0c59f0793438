/*
 * Single-instance WPF entry point. Main lets only the first process build and run the App, and
 * later launches hand their command lines to SignalExternalCommandLineArgs in the running
 * instance. That method stores the arguments for Client, brings the main view forward, or warns,
 * depending on loginSuccess. Application_Startup may change the current directory and record
 * first-launch arguments, then creates the shared scheduler queues. It then queues a server
 * version check that can start a client update.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using Caliburn.Micro;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media;
using System.IO;
using seldanix.Service;

namespace seldanix
{
    /// <summary>
    /// App.xaml的交互逻辑
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Key for InitializeAsFirstInstance; only launches that pass the same string are seen as
        /// duplicates of each other.
        /// </summary>
        private const string Unique = "Velbevia_Unique_Application_String";
        /// <summary>
        /// 网络操作 -> 文件下载队列
        /// </summary>
        public static NetworkSheduler downloadSheduler;

        /// <summary>
        /// 网络操作 -> Http 请求队列
        /// </summary>
        public static NetworkSheduler httpSheduler;

        /// <summary>
        /// 网络操作 -> 文件上传队列
        /// </summary>
        public static NetworkSheduler fileUploadSheduler;

        /// <summary>
        /// 本地操作 -> I/O 操作队列
        /// </summary>
        public static NetworkSheduler localWorkSheduler;

        /// <summary>
        /// 游戏设置构建队列，阻塞
        /// </summary>
        public static NetworkSheduler gameCommSheduler;

        /// <summary>
        /// Read by SignalExternalCommandLineArgs: while false, forwarded arguments are only stored
        /// and a bare relaunch just shows a warning.
        /// </summary>
        public static bool loginSuccess = false;
        public static String lanchGameId = "";

        /// <summary>
        /// The bootstrapper builds the MEF container and shows the login window (IShell) once
        /// the Startup handlers, Application_Startup among them, have run.
        /// </summary>
        public App()
        {
            new Bootstrapper<Framework.IShell>();
        }

        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment, so Main carries this
        /// attribute.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            try
            {
                // True only for the process that claims the key; any later process skips the block
                // and Main returns without showing a window.
                if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
                {
                    var application = new App();

                    // Loads App.xaml, so its resources and event hookups exist before Run starts
                    // the dispatcher loop.
                    application.InitializeComponent();
                    application.Run();

                    // Allow single instance code to perform cleanup operations
                    SingleInstance<App>.Cleanup();
                }
            }
            catch (Exception e)
            {
                // Any exception escaping startup or the message loop is written to file, and the
                // user sees a message before Main returns.
                ErrorSevice.WirteExceptionToFile(e);

                MessageBox.Show("客户端在运行中遇到了不可知的错误，关闭客户端", "星帆平台", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Both writers keep a leading element ahead of the real arguments, so the list's shape
        /// matches the Count &gt; 1 test in SignalExternalCommandLineArgs.
        /// </summary>
        public static IList<string> argsFromOtherProcess = null;

        #region ISingleInstanceApp Members

        /// <summary>
        /// More than one element means real arguments were passed: they are stored, and Client acts
        /// on them at once only after login. One element or none is a plain relaunch: after login
        /// the main view is shown through the event aggregator, otherwise the user is told the
        /// client is already running. The method always returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // 另一个程序启动true
            if (args.Count > 1)
            {
                // 设置参数给具体的传送带上比较
                argsFromOtherProcess = args;

                if (loginSuccess)
                {
                    Client.getInstance().handleRequest();
                }
            }
            else
            {
                if (loginSuccess)
                {
                    IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
                    // Sent through Caliburn's event aggregator, so whichever view model handles
                    // ShowMainViewEvent brings the window up.
                    eventAggregator.Publish(new Events.ShowMainViewEvent());
                }
                else
                {
                    Microsoft.Windows.Controls.MessageBox.Show("您已经启动客户端！", "星帆平台", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            
            return true;
        }

        #endregion

        /// <summary>
        /// Runs during startup on the UI thread, which is why SynchronizationContext.Current is the
        /// dispatcher context passed to the schedulers.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 开始的时候的渲染设置
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

            // 如果第一次启动的参数存在，则把参数放到启动参数
            if (e.Args.Count() != 0)
            {
                // This throws if the "velbevia" key or its "dir" value is absent. The current
                // directory must be changed before ClientFileOperate is first used, because its
                // workDir resolves "." once.
                RegistryKey regRootKey = Registry.ClassesRoot;
                RegistryKey regSubKey = regRootKey.OpenSubKey("velbevia");
                string startupLocation = regSubKey.GetValue("dir") as string;
                Directory.SetCurrentDirectory(startupLocation);
                List<string> args = e.Args.ToList();
                // Example: launched with "a b", the list becomes ["default","a","b"], Count 3.
                args.Insert(0, "default");
                argsFromOtherProcess = args;
            }

            // 构建各种消息队列
            downloadSheduler = new NetworkSheduler(SynchronizationContext.Current);
            // Every queue gets the same UI context and must exist before EnqueueNetworkJob is
            // called, including the version check below.
            httpSheduler = new NetworkSheduler(SynchronizationContext.Current);
            localWorkSheduler = new NetworkSheduler(SynchronizationContext.Current);
            gameCommSheduler = new NetworkSheduler(SynchronizationContext.Current);
            fileUploadSheduler = new NetworkSheduler(SynchronizationContext.Current);
            UserDir.check();

            // 启动时候验证版本
            ClientVersion local = Client.getInstance().getLocalVersion();
            // 与服务器通信版本
            httpSheduler.EnqueueNetworkJob<ClientVersion>(
                () => HttpClient.getInstance().getServerLatestVersion(),
                (Task<ClientVersion> operation) =>
                {
                    // A failed fetch shows the first inner exception's message and skips the
                    // version comparison.
                    if (operation.Exception != null)
                    {
                        Microsoft.Windows.Controls.MessageBox.Show(
                                        operation.Exception.InnerExceptions[0].Message,
                                        "星帆平台",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);
                        return;
                    }

                    ClientVersion onServer = operation.Result;
                    // A null server version means no comparison; an update starts only when the
                    // local version is older.
                    if (onServer != null)
                    {
                        // 更新版本
                        if (local.oldThan(onServer))
                        {
                            Client.getInstance().update();
                        }
                    }
                });
        }
    }
}
