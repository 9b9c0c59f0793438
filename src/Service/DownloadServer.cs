using System;

namespace seldanix.Service
{
    /// <summary>
    /// Drives the download engine: Download\Setting.ini, the metafiles in Download\Meta and the
    /// game files in Download\Game.
    /// </summary>
    class DownloadServer
    {
        private static DownloadServer s_instance;

        public static DownloadServer getInstance()
        {
            if (s_instance == null)
            {
                s_instance = new DownloadServer();
            }
            return s_instance;
        }

        public void downloadSeverInit(string dir, uint accountId, string loginName)
        {
            throw new NotImplementedException("see issue 6");
        }

        public void downloadServerDestroy()
        {
            throw new NotImplementedException("see issue 6");
        }

        public void suspend(string gameId)
        {
            throw new NotImplementedException("see issue 6");
        }

        public void resume(string gameId)
        {
            throw new NotImplementedException("see issue 6");
        }

        public void deleteMetafile(Game game)
        {
            throw new NotImplementedException("see issue 6");
        }

        public void deleteGameOperate(Game game, bool deleteFiles)
        {
            throw new NotImplementedException("see issue 6");
        }

        public void downloadDLC(DLC dlc, Game baseGame)
        {
            throw new NotImplementedException("see issue 6");
        }
    }
}
