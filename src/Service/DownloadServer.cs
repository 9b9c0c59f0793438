/*
 * Starts the download engine and a one-second DispatcherTimer whose refresh polls the engine for
 * every game in downloadList and every DLC in m_dlcs, writing progress text onto each Game and
 * settling DLC status. m_engine, downloadList and m_dlcs are the shared state: downloadSeverInit
 * must run before the task methods do real work, and downloadServerDestroy tears all of it down. A
 * finished game has its task removed and leaves the list. A DLC is registered in m_dlcs only after
 * its metafile fetch and addTask succeed on the network scheduler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DownloadEngine;
using seldanix.Configuration;
using seldanix.Download;

namespace seldanix.Service
{
    /// <summary>
    /// Drives the download engine: Download\Setting.ini, the metafiles in Download\Meta and the
    /// game files in Download\Game. The engine work is done by the methods that take ids and names;
    /// the ones that take a Game or DLC hand on to them and keep the download list and the view up
    /// to date.
    /// </summary>
    class DownloadServer
    {
        /// <summary>
        /// Created on the first getInstance call and kept for the life of the process.
        /// </summary>
        private static DownloadServer s_instance;

        /// <summary>
        /// Null until startEngine and again after downloadServerDestroy; the engine methods then
        /// fall back to ERR_ARGUMENT, ERR_FILE, null or doing nothing.
        /// </summary>
        private Engine m_engine;
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher thread, so refresh changes Game properties on
        /// the thread that raised it.
        /// </summary>
        private DispatcherTimer m_timer;

        //下载列表，GameDownloadViewModel 显示的就是它
        public DownloadList downloadList = new DownloadList();

        //下载中的DLC
        private Dictionary<string, DLC> m_dlcs = new Dictionary<string, DLC>();

        public static DownloadServer getInstance()
        {
            if (s_instance == null)
            {
                s_instance = new DownloadServer();
            }
            return s_instance;
        }

        /// <summary>
        /// accountId and loginName are the engine's identity among its peers; the stand-in engine
        /// has no peers and does not take them: it asks the file host with the login's session
        /// (HttpClient's cookies).
        /// </summary>
        public void downloadSeverInit(string dir, uint accountId, string loginName)
        {
            int result = startEngine(dir);
            // On failure no timer is started, so nothing in the list is ever refreshed, yet
            // m_engine still holds the engine that failed init.
            if (result != ResultStatus.ERR_SUCCESS)
            {
                ErrorLog.WriteErrorLog(new Exception("下载引擎启动失败：" + result));
                return;
            }
            m_timer = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromSeconds(1);
            m_timer.Tick += (sender, e) => refresh();
            m_timer.Start();
        }

        public int startEngine(string dir)
        {
            // A second call destroys the previous engine before creating the new one, so at most
            // one engine is held.
            if (m_engine != null)
            {
                m_engine.destroy();
            }
            m_engine = new Engine();
            return m_engine.init(Path.Combine(dir, "Setting.ini"), HttpClient.getInstance().CookieContainer);
        }

        public void downloadServerDestroy()
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer = null;
            }
            if (m_engine != null)
            {
                m_engine.destroy();
                m_engine = null;
            }
            // The flags are reset before the list is emptied so that bound games no longer show as
            // queued or downloading.
            foreach (Game game in downloadList)
            {
                game.isAddToTask = false;
                game.isDownloading = false;
            }
            downloadList.Clear();
            m_dlcs.Clear();
        }

        #region 引擎操作（id、名字）

        /// <summary>
        /// Hands the engine the task of the game's metafile (patch 0: its latest) to download into
        /// Download\Game\folderName.
        /// </summary>
        public int addTask(string gameId, string gameName, int patchVer, string folderName, bool suspended)
        {
            // Patch 0 picks the highest patch's metafile; with no engine or no metafile the engine
            // is not called at all.
            string metaName = DownloadFileServer.findMetaFile(gameName, patchVer);
            if (m_engine == null || metaName == null)
            {
                return ResultStatus.ERR_ARGUMENT;
            }
            return m_engine.addTask(gameId, metaName, folderName, suspended);
        }

        /// <summary>
        /// A game whose metafile is there and whose files are unfinished gets its task back,
        /// suspended: true. Otherwise false and no task.
        /// </summary>
        public bool restoreTask(string gameId, string gameName)
        {
            // The folder is the game's name, the same folder that check and removeDownload use.
            if (addTask(gameId, gameName, 0, gameName, true) != ResultStatus.ERR_SUCCESS)
            {
                return false;
            }
            TaskInfo info = m_engine.queryTask(gameId);
            // With 40 of 100 bytes done the task is kept; 100 of 100, or 0 of 0, removes it and
            // returns false.
            if (info.DoneBytes < info.TotalBytes)
            {
                return true;
            }
            m_engine.removeTask(gameId);
            return false;
        }

        public TaskInfo progress(string gameId)
        {
            return m_engine == null ? null : m_engine.queryTask(gameId);
        }

        public void suspend(string gameId)
        {
            if (m_engine != null)
            {
                m_engine.suspendTask(gameId);
            }
        }

        public void resume(string gameId)
        {
            if (m_engine != null)
            {
                m_engine.resumeTask(gameId);
            }
        }

        /// <summary>
        /// Checks Download\Game\gameName against the game's latest metafile: ERR_SUCCESS,
        /// ERR_CHECKSHA for a changed file, ERR_FILE for a missing one or no metafile.
        /// </summary>
        public int check(string gameName)
        {
            string metaName = DownloadFileServer.findMetaFile(gameName, 0);
            if (m_engine == null || metaName == null)
            {
                return ResultStatus.ERR_FILE;
            }
            return m_engine.checkFiles(metaName, gameName);
        }

        /// <summary>
        /// Drops the game's task and metafiles, and with deleteFiles its folder Download\Game\gameName.
        /// </summary>
        public void removeDownload(string gameId, string gameName, bool deleteFiles)
        {
            if (m_engine != null)
            {
                m_engine.removeTask(gameId);
            }
            // Every patch version's metafile is deleted, not only the latest.
            foreach (string metaName in DownloadFileServer.findMetaFiles(gameName).Values)
            {
                File.Delete(Path.Combine(UserDir.downloadMetaDir.FullName, metaName));
            }
            string gameDir = Path.Combine(UserDir.downloadGameDir.FullName, gameName);
            if (deleteFiles && Directory.Exists(gameDir))
            {
                Directory.Delete(gameDir, true);
            }
        }

        #endregion

        #region 游戏与DLC

        /// <summary>
        /// Starts (or restores, suspended) the game's download and puts it into the download list.
        /// </summary>
        public int addGame(Game game, int patchVer, bool suspended)
        {
            int result = addTask(game.m_gameID, game.m_name, patchVer, game.m_name, suspended);
            if (result == ResultStatus.ERR_SUCCESS)
            {
                addToList(game);
            }
            return result;
        }

        public void addToList(Game game)
        {
            // The Contains guard keeps a game listed once even when it is added again; updateGame
            // fills its progress now rather than on the next tick.
            if (!downloadList.Contains(game))
            {
                downloadList.Add(game);
            }
            game.isAddToTask = true;
            updateGame(game);
        }

        private void removeFromList(Game game)
        {
            game.isAddToTask = false;
            game.isDownloading = false;
            downloadList.Remove(game);
        }

        private static string sizeText(long bytes)
        {
            // Examples: 512 gives "512B", 1536 gives "1.5KB", 3145728 gives "3.0MB".
            if (bytes >= 1024 * 1024)
            {
                return (bytes / (1024.0 * 1024)).ToString("0.0") + "MB";
            }
            return bytes >= 1024 ? (bytes / 1024.0).ToString("0.0") + "KB" : bytes + "B";
        }

        private void refresh()
        {
            // The loop works on copies because updateGame can remove a finished game from
            // downloadList, and finished DLCs are removed from m_dlcs inside the loop.
            foreach (Game game in downloadList.ToList())
            {
                updateGame(game);
            }
            foreach (KeyValuePair<string, DLC> dlc in m_dlcs.ToList())
            {
                TaskInfo info = progress(dlc.Key);
                // A null answer, with no engine or no task, is handled like a failure: the DLC
                // goes back to PURCHASED.
                if (info == null || info.State == TaskState.Finished || info.State == TaskState.Failed)
                {
                    dlc.Value.dlcStatus = info != null && info.State == TaskState.Finished ? DLCStatus.DOWNLOWDED : DLCStatus.PURCHASED;
                    m_dlcs.Remove(dlc.Key);
                    m_engine.removeTask(dlc.Key);
                }
            }
        }

        private void updateGame(Game game)
        {
            TaskInfo info = progress(game.m_gameID);
            if (info == null)
            {
                return;
            }
            // Multiplying before dividing keeps integer precision: 250 of 1000 bytes gives 25. A
            // zero total counts as 100.
            int percent = info.TotalBytes == 0 ? 100 : (int)(info.DoneBytes * 100 / info.TotalBytes);
            game.downloadSize = sizeText(info.DoneBytes) + "/" + sizeText(info.TotalBytes);
            game.downSpeed = sizeText(info.Speed) + "/s";
            game.completePercentageInt = percent;
            game.completePercentage = percent + "%";
            // For example, 600 bytes left at 200 B/s gives 3 seconds; at zero speed a placeholder
            // is shown instead of dividing by zero.
            game.remainTime = info.Speed > 0 ? TimeHelper.toHourMinuteSecond((int)((info.TotalBytes - info.DoneBytes) / info.Speed)) : "--:--:--";
            game.isDownloading = info.State == TaskState.Running;
            // The downloaded files stay in Download\Game; only the engine task and the list entry
            // go away.
            if (info.State == TaskState.Finished)
            {
                game.status = GameStatus.DownLoaded;
                game.isDownloaded = true;
                m_engine.removeTask(game.m_gameID);
                removeFromList(game);
            }
            else if (info.State == TaskState.Failed)
            {
                // A failed task stays in the engine and in the list; its percent text is replaced
                // by the engine's result code.
                game.completePercentage = "下载失败（" + info.Result + "）";
            }
        }

        /// <summary>
        /// The files and the game's status are kept; only the task, the metafiles and the list
        /// entry go.
        /// </summary>
        public void deleteMetafile(Game game)
        {
            removeDownload(game.m_gameID, game.m_name, false);
            removeFromList(game);
        }

        public void deleteGameOperate(Game game, bool deleteFiles)
        {
            removeDownload(game.m_gameID, game.m_name, deleteFiles);
            removeFromList(game);
            game.isDownloaded = false;
            // Only a DownLoaded game falls back to Initial, and only when its files were deleted.
            if (deleteFiles && game.status == GameStatus.DownLoaded)
            {
                game.status = GameStatus.Initial;
            }
        }

        /// <summary>
        /// Fetches the DLC's metafile and downloads its files into the base game's folder.
        /// </summary>
        public void downloadDLC(DLC dlc, Game baseGame)
        {
            Game dlcGame = dlc.getGame();
            // The DLC's own patch versions are used first, then those of its game; only the first
            // entry is downloaded.
            List<int> patchVers = dlc.validPatchVers ?? (dlcGame == null ? null : dlcGame.validPatchVers);
            if (patchVers == null || patchVers.Count == 0)
            {
                Microsoft.Windows.Controls.MessageBox.Show("该DLC暂时没有可下载的版本！", "星河游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The status is set before the network job so the view shows the DLC as downloading; a
            // failed start sets it back to PURCHASED.
            dlc.dlcStatus = DLCStatus.DOWNLOWDING;
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                // The fetch's outcome is not checked here; without the metafile, addTask returns
                // ERR_ARGUMENT and the failure branch runs.
                HttpClient.getInstance().downloadMetafile(dlc.gameID, dlc.name, patchVers[0], true);
                return addTask(dlc.gameID, dlc.name, patchVers[0], baseGame.m_name, false);
            }, (Task<int> operation) =>
            {
                if (operation.Exception != null || operation.Result != ResultStatus.ERR_SUCCESS)
                {
                    dlc.dlcStatus = DLCStatus.PURCHASED;
                    // For an exception, the message of its first inner exception is shown;
                    // otherwise the engine's result code.
                    string message = operation.Exception != null ? operation.Exception.InnerExceptions[0].Message : "DLC下载启动失败（" + operation.Result + "）";
                    Microsoft.Windows.Controls.MessageBox.Show(message, "星河游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // Once it is in m_dlcs, refresh polls the DLC by its gameID; starting the same DLC
                // again replaces the entry.
                m_dlcs[dlc.gameID] = dlc;
            });
        }

        #endregion
    }
}
