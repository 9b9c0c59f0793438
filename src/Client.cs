using System;
using System.Collections.Generic;
using seldanix.Events;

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

        public void update()
        {
            throw new NotImplementedException("see issue 3");
        }

        public void showProcessWindow(string title)
        {
            throw new NotImplementedException("see issue 3");
        }

        public void closePrecessWindow()
        {
            throw new NotImplementedException("see issue 3");
        }

        public Game findGame(string gameId)
        {
            return m_gameList.findGame(gameId);
        }

        public LatestGameList getLatestGameList()
        {
            throw new NotImplementedException("see issue 5");
        }

        public void initGameList(Action callback)
        {
            throw new NotImplementedException("see issue 5");
        }

        public void updateGameList()
        {
            throw new NotImplementedException("see issue 5");
        }

        public void updateLocalGamelist()
        {
            throw new NotImplementedException("see issue 7");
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

        public void uploadErrorlog(string errorLogFile)
        {
            throw new NotImplementedException("see issue 3");
        }

        public void initClientData()
        {
            throw new NotImplementedException("see issue 3");
        }

        public void handleRequest()
        {
            throw new NotImplementedException("see issue 4");
        }

        public void uploadUserAction()
        {
            throw new NotImplementedException("see issue 3");
        }
    }
}
