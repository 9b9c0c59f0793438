using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jayrock.Json;
using seldanix.Configuration;
using seldanix.Events;
using seldanix.Service;

namespace seldanix
{
    /// <summary>
    /// The logged-in session: the user, the owned games and DLCs, and the work after login.
    /// </summary>
    public class LatestGameList
    {
        public GameList gameList;
    }

    public class Client
    {
        private static Client s_instance;

        public UserInfoManager userInfoManager { get; set; }
        public GameList m_gameList { get; set; }
        public IEnumerable<Game> m_DLCList { get; set; }
        public Uri DefaultImage { get; set; }
        public Dictionary<string, string> gameProcessDic { get; set; }

        private Client()
        {
            userInfoManager = new UserInfoManager();
            m_gameList = new GameList();
            m_DLCList = new List<Game>();
            gameProcessDic = new Dictionary<string, string>();
        }

        public static Client getInstance()
        {
            if (s_instance == null)
            {
                s_instance = new Client();
            }
            return s_instance;
        }

        public ClientVersion getLocalVersion()
        {
            return new ClientVersion(typeof(Client).Assembly.GetName().Version);
        }

        /// <summary>
        /// 下载服务器上的新版本安装程序，启动它，然后关闭客户端
        /// </summary>
        public void update()
        {
            App.httpSheduler.EnqueueNetworkJob<string>(downloadUpdate, (Task<string> operation) =>
            {
                if (operation.Exception != null)
                {
                    Microsoft.Windows.Controls.MessageBox.Show(operation.Exception.InnerExceptions[0].Message, "星帆平台", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }
                Process.Start(operation.Result);
                System.Windows.Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// The server's latest setup saved into the user folder; its path.
        /// </summary>
        internal string downloadUpdate()
        {
            ClientVersion latest = HttpClient.getInstance().getServerLatestVersion();
            string setupFile = Path.Combine(UserDir.dir.FullName, Path.GetFileName(new Uri(latest.url).LocalPath));
            HttpClient.getInstance().downloadFileTo(latest.url, setupFile);
            return setupFile;
        }

        public void showProcessWindow(string title)
        {
            Caliburn.Micro.IoC.Get<Caliburn.Micro.IEventAggregator>().Publish(new ShowProcessWindowEvent(true, title));
        }

        public void closePrecessWindow()
        {
            Caliburn.Micro.IoC.Get<Caliburn.Micro.IEventAggregator>().Publish(new ShowProcessWindowEvent(false));
        }

        public Game findGame(string gameId)
        {
            return m_gameList.findGame(gameId);
        }

        // 服务器返回的游戏列表：本次登录的和上次登录保存在 UserDir.dir 下的
        private string m_gameListReply;
        private string m_lastGameListReply = "";
        private LatestGameList m_latestGameList = new LatestGameList { gameList = new GameList() };

        /// <summary>
        /// The games new since the previous login, refilled at each login. Each is the same Game
        /// as in m_gameList.
        /// </summary>
        public LatestGameList getLatestGameList()
        {
            return m_latestGameList;
        }

        /// <summary>
        /// Compares the reply kept at the previous login against this login's.
        /// </summary>
        private void fillLatestGameList()
        {
            m_latestGameList.gameList.Clear();
            GameList compared = m_gameListReply == null ? null : GameList.compare(m_lastGameListReply, m_gameListReply);
            if (compared != null)
            {
                foreach (Game game in compared)
                {
                    Game owned = findGame(game.m_gameID);
                    if (owned != null)
                    {
                        m_latestGameList.gameList.Add(owned);
                    }
                }
            }
        }

        public void initGameList(Action callback)
        {
            DefaultImage = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "default.png"));
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                return HttpClient.getInstance().getGameList();
            }, operation =>
            {
                // A login starts the list afresh: nothing of the previous user's games stays.
                m_gameList.Clear();
                if (operation.Exception != null)
                {
                    ErrorSevice.HandleException(operation.Exception.InnerExceptions[0].Message);
                }
                else
                {
                    m_lastGameListReply = File.Exists(gameListReplyFile()) ? File.ReadAllText(gameListReplyFile()) : "";
                    mergeGameList(operation.Result);
                }
                fillLatestGameList();
                callback();
            });
        }

        public void updateGameList()
        {
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                return HttpClient.getInstance().getGameList();
            }, operation =>
            {
                if (operation.Exception == null)
                {
                    mergeGameList(operation.Result);
                }
            });
        }

        private string gameListReplyFile()
        {
            return UserDir.dir.FullName + "gameList_" + userInfoManager.loginName + ".json";
        }

        /// <summary>
        /// Keeps the reply for getLatestGameList. GameList reads "games" as game objects, while the
        /// reply wraps each in user_game or user_game_serial. Games already listed stay the same
        /// objects; DLCs go to m_DLCList.
        /// </summary>
        private void mergeGameList(string reply)
        {
            m_gameListReply = reply;
            File.WriteAllText(gameListReplyFile(), reply);
            JsonObject json = jsonHelp.convertJsonData(reply);
            JsonArray games = new JsonArray();
            foreach (JsonObject item in (JsonArray)json["games"])
            {
                games.Add(item["user_game"] ?? item["user_game_serial"]);
            }
            json["games"] = games;
            GameList fresh = new GameList(json);
            foreach (Game game in m_gameList.Where(x => fresh.findGame(x.m_gameID) == null).ToList())
            {
                m_gameList.Remove(game);
            }
            foreach (Game game in fresh.getPureGameList().Where(x => findGame(x.m_gameID) == null))
            {
                m_gameList.Add(game);
            }
            m_DLCList = fresh.getDlcGameList().ToList();
        }

        /// <summary>
        /// Refreshes the local-game catalogue increment when the setting asks for the latest list;
        /// a failure keeps the file already there.
        /// </summary>
        public void updateLocalGamelist()
        {
            if (!Properties.Settings.Default.bDownloadLatestGameListFile)
            {
                return;
            }
            App.localWorkSheduler.EnqueueNetworkJob(() => HttpClient.getInstance().GetGameListJson(), op =>
            {
                if (op.Exception != null)
                {
                    Configuration.ErrorLog.WriteErrorLog(op.Exception.GetBaseException());
                }
            });
        }

        /// <summary>
        /// After login: the games whose metafile is there and whose files are unfinished go back
        /// into the download list, suspended.
        /// </summary>
        public void initDownloadGame()
        {
            foreach (Game game in m_gameList.getPureGameList())
            {
                if (!game.isAddToTask && Service.DownloadServer.getInstance().restoreTask(game.m_gameID, game.m_name))
                {
                    Service.DownloadServer.getInstance().addToList(game);
                }
            }
        }

        /// <summary>
        /// A failed upload is only logged; what it should have sent stays for the next login.
        /// </summary>
        private static void logUploadFault(Task operation)
        {
            if (operation.Exception != null)
            {
                ErrorLog.WriteErrorLog(operation.Exception);
            }
        }

        public void uploadErrorlog(string errorLogFile)
        {
            App.httpSheduler.EnqueueNetworkJob(() => { sendErrorLog(); }, logUploadFault);
        }

        /// <summary>
        /// Sends the error log, and empties it once the server took it.
        /// </summary>
        internal bool sendErrorLog()
        {
            if (!File.Exists(ErrorLog.errorLogFile))
            {
                return false;
            }
            string text = File.ReadAllText(ErrorLog.errorLogFile);
            if (text.Length == 0 || !HttpClient.getInstance().uploadErrorLog(text))
            {
                return false;
            }
            File.WriteAllText(ErrorLog.errorLogFile, "");
            return true;
        }

        public void initClientData()
        {
            App.httpSheduler.EnqueueNetworkJob(() => { sendClientData(); }, logUploadFault);
        }

        internal bool sendClientData()
        {
            return HttpClient.getInstance().uploadClientInfo(new Computer().getJsonData());
        }

        /// <summary>
        /// 处理其他进程（桌面快捷方式）传来的请求，处理后清空
        /// </summary>
        public void handleRequest()
        {
            if (App.argsFromOtherProcess == null)
            {
                return;
            }
            foreach (string gameId in launchGameIds(App.argsFromOtherProcess))
            {
                Game game = findGame(gameId);
                if (game != null)
                {
                    GameManager.getInstance().lanchGame(game);
                }
            }
            App.argsFromOtherProcess = null;
        }

        // Lancher.CreateShortcutToDesktop 写入快捷方式的地址
        private const string LAUNCH_URL = "velbevia://launch/";

        /// <summary>
        /// The game ids of the velbevia://launch/&lt;gameId&gt; arguments; entry 0 is never a request.
        /// </summary>
        public static List<string> launchGameIds(IList<string> args)
        {
            List<string> gameIds = new List<string>();
            for (int i = 1; i < args.Count; i++)
            {
                if (args[i].StartsWith(LAUNCH_URL, StringComparison.OrdinalIgnoreCase))
                {
                    string gameId = args[i].Substring(LAUNCH_URL.Length).Trim('/');
                    if (gameId != "")
                    {
                        gameIds.Add(gameId);
                    }
                }
            }
            return gameIds;
        }

        public void uploadUserAction()
        {
            App.httpSheduler.EnqueueNetworkJob(() => { sendUserAction(); }, logUploadFault);
        }

        /// <summary>
        /// Sends the user-action log, and clears it only once the server took it.
        /// </summary>
        internal bool sendUserAction()
        {
            string actions = UerActionLog.readFromFile();
            if (actions.Length == 0 || !HttpClient.getInstance().uploadUserAction(actions))
            {
                return false;
            }
            return UerActionLog.clearFile();
        }
    }
}
