/*
 * Turns a game's button actions into calls on its Lancher and on DownloadServer, and shows the
 * outcome in message boxes. Checking and downloading run as queued jobs whose continuations report
 * the result. Downloading first fetches the metafile through HttpClient and only then registers
 * the game with DownloadServer. One instance is created on first use and then reused.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using seldanix.Download;
using seldanix.Events;
using System.IO;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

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

        /// <summary>
        /// Installed: start it; downloaded but not installed: run its installer; else ask for the
        /// download first.
        /// </summary>
        public void lanchGame(Game game)
        {
            // Only green and simple installs can be started from the client; any other type gets a
            // warning and stops here.
            if (game.m_installType != InstallType.GREEN && game.m_installType != InstallType.SIMPLE)
            {
                MessageBox.Show("该游戏不能在客户端中启动！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Lancher lancher = game.getLancher();
            // Installed is tested before the setup file, so an installed game starts even while
            // its installer is still on disk.
            if (lancher.installed())
            {
                lancher.startExe();
            }
            else if (File.Exists(lancher.setupFile))
            {
                lancher.startSetup();
            }
            else
            {
                MessageBox.Show("请先下载游戏！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public void uninstallGame(Game game)
        {
            game.getLancher().uninstall();
        }

        public void revokeGame(Game game)
        {
            game.getLancher().revoke();
        }

        /// <summary>
        /// Checks the game's files against its metafile and says how they are.
        /// </summary>
        public void checkGame(Game game)
        {
            // Runs on the download scheduler, not the HTTP one; its result is a ResultStatus code.
            App.downloadSheduler.EnqueueNetworkJob(() =>
            {
                return DownloadServer.getInstance().check(game.m_name);
            }, (Task<int> operation) =>
            {
                string message;
                // A failed task carries an AggregateException, and only its first inner message is
                // shown.
                if (operation.Exception != null)
                {
                    message = operation.Exception.InnerExceptions[0].Message;
                }
                else if (operation.Result == ResultStatus.ERR_SUCCESS)
                {
                    message = "文件完整！";
                }
                else if (operation.Result == ResultStatus.ERR_CHECKSHA)
                {
                    message = "文件已损坏，请重新下载！";
                }
                else if (operation.Result == ResultStatus.ERR_FILE)
                {
                    message = "文件不完整或尚未下载！";
                }
                else
                {
                    message = "检验失败（" + operation.Result + "）！";
                }
                // Only a clean success gets the information icon; every other outcome is shown as
                // a warning.
                MessageBox.Show(message, "星云游戏", MessageBoxButton.OK, operation.Exception == null && operation.Result == ResultStatus.ERR_SUCCESS ? MessageBoxImage.Information : MessageBoxImage.Warning);
            });
        }

        /// <summary>
        /// Fetches the metafile of the game's first valid patch version, starts the download and
        /// shows the download view.
        /// </summary>
        public void downloadGame(Game game)
        {
            // A game already in the download tasks is not added again; the download view is just
            // shown.
            if (game.isAddToTask)
            {
                IoC.Get<IEventAggregator>().Publish(new NavigateToDownloadView());
                return;
            }
            if (game.validPatchVers == null || game.validPatchVers.Count == 0)
            {
                MessageBox.Show("该游戏暂时没有可下载的版本！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The first entry of validPatchVers is the version downloaded, so the list's order
            // decides which patch is fetched.
            int patchVer = game.validPatchVers[0];
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                HttpClient.getInstance().downloadMetafile(game.m_gameID, game.m_name, patchVer, true);
            }, (Task operation) =>
            {
                if (operation.Exception != null)
                {
                    MessageBox.Show(operation.Exception.InnerExceptions[0].Message, "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Reached only after the metafile download ended without an exception; any status
                // but ERR_SUCCESS stops before the view switch.
                int result = DownloadServer.getInstance().addGame(game, patchVer, false);
                if (result != ResultStatus.ERR_SUCCESS)
                {
                    MessageBox.Show("下载启动失败（" + result + "）！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                IoC.Get<IEventAggregator>().Publish(new NavigateToDownloadView());
            });
        }

        public void deleteGame(Game game)
        {
            // Files are deleted only on Yes; No leaves the game and its files as they are.
            if (MessageBox.Show("是否删除该游戏在硬盘上的下载文件？", "星云游戏", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                DownloadServer.getInstance().deleteGameOperate(game, true);
            }
        }
    }
}
