using System;

namespace seldanix.Service
{
    /// <summary>
    /// The operations on one owned game that its buttons start.
    /// </summary>
    class GameManager
    {
        private static GameManager s_instance;

        public static GameManager getInstance()
        {
            if (s_instance == null)
            {
                s_instance = new GameManager();
            }
            return s_instance;
        }

        public void lanchGame(Game game)
        {
            throw new NotImplementedException("see issue 5");
        }

        public void uninstallGame(Game game)
        {
            throw new NotImplementedException("see issue 5");
        }

        public void revokeGame(Game game)
        {
            throw new NotImplementedException("see issue 5");
        }

        public void checkGame(Game game)
        {
            throw new NotImplementedException("see issue 6");
        }

        public void downloadGame(Game game)
        {
            throw new NotImplementedException("see issue 6");
        }

        public void deleteGame(Game game)
        {
            throw new NotImplementedException("see issue 6");
        }
    }
}
