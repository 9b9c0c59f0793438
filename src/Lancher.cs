/*
 * Runs a game's setup, uninstall, launch and revoke steps through external processes whose paths
 * come from the game's shell. Each action shows the client's progress window, starts a process
 * with an Exited handler, and sets game.status to an in-between value. The handler then sets the
 * final status, either from gameShell.installed() or to a fixed value. Exited is raised off the UI
 * thread, so any handler that touches the UI goes through the application dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using seldanix.Service;
using Microsoft.Win32;
using seldanix.Configuration;
using System.Management;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

namespace seldanix
{
    public class Lancher
    {
        public Game game;
        /// <summary>
        /// Chosen by install type in the constructor; every exe, installer and uninstall path and
        /// the installed check come from it.
        /// </summary>
        public IGameShell gameShell;
        public string gameId;
        public string dlcId;
        public string gameName; //游戏名&dlc名
        /// <summary>
        /// Installer path read once from the shell at construction.
        /// </summary>
        public string setupFile;


        /// <summary>
        /// Picks the shell by install type (GREEN or SIMPLE), then caches the id, the name and the
        /// installer path from the game and the shell.
        /// </summary>
        public Lancher(Game _game)
        {
            game = _game;
            if (game.m_installType == InstallType.GREEN) gameShell = new GreenGameShell(game.m_gameID,_game.gameName);
            else if (game.m_installType == InstallType.SIMPLE) gameShell = new InstallGameShell(game.m_gameID,_game.gameName);

            gameId = game.m_gameID;
            gameName = game.gameName;
            setupFile = gameShell.getInstallSource();
        }

        /// <summary>
        /// 在桌面生成快捷方式
        /// </summary>
        public void CreateShortcutToDesktop()
        {
            try
            {
                string deskPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                // The shortcut is named after gameName, and uninstall builds the same path to
                // delete it, so the two must stay in step.
                string shortcutPath = deskPath + "\\" + game.gameName + ".url";
                // An existing shortcut is left untouched.
                if (!File.Exists(shortcutPath))
                {
                    FileInfo info = new FileInfo(gameShell.getExeFile());
                    using (StreamWriter writer = new StreamWriter(shortcutPath))
                    {
                        writer.WriteLine("[InternetShortcut]");
                        // The shortcut opens a custom URL scheme carrying the game id, so opening
                        // it hands the id to whatever handles that scheme rather than running the
                        // exe directly.
                        writer.WriteLine("URL=velbevia://launch/" + game.m_gameID);
                        writer.WriteLine("IconIndex=0");
                        // The icon line is written only when the exe exists, with forward slashes,
                        // so C:\Games\x.exe becomes C:/Games/x.exe.
                        if (File.Exists(info.FullName))
                        {
                            string icon = info.FullName.Replace('\\', '/');
                            writer.WriteLine("IconFile=" + icon);
                        }
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and no shortcut is made.
                ErrorLog.WriteErrorLog(ex);
            }

        }

        /// <summary>
        /// Starts the installer and marks the game Installing; setupProcess_Exited sets the final
        /// status. A missing setup file only shows a warning and leaves the status unchanged.
        /// </summary>
        public void startSetup()
        {
            try
            {
                Client.getInstance().showProcessWindow("正在启动 " + game.m_chineseName + " 安装程序...");
                if (!System.IO.File.Exists(setupFile))
                {

                    MessageBox.Show("找不到该游戏的安装文件，请检查游戏是否完整下载", "杉果游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    Process setupProcess = new Process();
                    setupProcess.StartInfo.FileName = setupFile;
                    // Runs the installer from its own folder so that relative paths inside it
                    // resolve.
                    setupProcess.StartInfo.WorkingDirectory = new FileInfo(setupFile).Directory.ToString();
                    // Without EnableRaisingEvents, Exited would never fire and the status would
                    // stay Installing.
                    setupProcess.EnableRaisingEvents = true;
                    setupProcess.Exited += new EventHandler(setupProcess_Exited);
                    bool resualt = setupProcess.Start();
                    Client.getInstance().showProcessWindow("正在安装 " + game.m_chineseName + "！");
                    if (resualt)
                    {
                        game.status = GameStatus.Installing;
                    }
                    // Keeps the installing message up for two seconds before the window is closed.
                    System.Threading.Thread.Sleep(2000);
                }
                Client.getInstance().closePrecessWindow();
            }
            catch (Exception ex)
            {
                // The progress window is closed on failure too.
                Client.getInstance().closePrecessWindow();
                ErrorSevice.HandleException(ex);
            }

        }

        /// <summary>
        /// Runs when the installer exits. If the shell now reports the game present, the status
        /// becomes Installed and a desktop shortcut is made; otherwise the game goes back to
        /// DownLoaded.
        /// </summary>
        void setupProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                if (installed())
                {
                    game.status = GameStatus.Installed;
                    CreateShortcutToDesktop();
                    if (game.m_installType == InstallType.GREEN)
                    {

                        // The prompt is a message box, so it is sent to the UI thread; only GREEN
                        // installs offer to start the game.
                        App.Current.Dispatcher.Invoke(new Action(this.installedCallback));

                    }



                }
                else
                {
                    game.status = GameStatus.DownLoaded;
                }

            }
            catch (Exception ex)
            {

                ErrorSevice.HandleException(ex);

            }


        }

        /// <summary>
        /// Starts the game only when the user answers Yes.
        /// </summary>
        private void installedCallback()
        {

            if (MessageBox.Show(game.m_chineseName + " 安装成功,是否启动游戏？", "杉果游戏", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                startExe();
            }
        }

        /// <summary>
        /// Delegates to the shell; both the setup and the uninstall exit handlers use it to choose
        /// the next status.
        /// </summary>
        public bool installed()
        {
            return gameShell.installed();
        }

        /// <summary>
        /// Runs the shell's uninstall command through "cmd /c" with no window, quoted as a whole
        /// as in revoke. An MsiExec command using /I (install) is switched to /X so that it
        /// removes the product instead.
        /// </summary>
        public void uninstall()
        {
            try
            {
                Client.getInstance().showProcessWindow("正在启动 " + game.m_chineseName + " 的卸载程序...");
                string uninstallString = gameShell.getUninstallString();
                // Both checks are case-sensitive, and Replace changes every "/I" in the string,
                // not just the first.
                if (uninstallString.Contains("MsiExec.exe") && uninstallString.Contains("/I"))
                {
                    uninstallString = uninstallString.Replace("/I", "/X");
                }
                ProcessStartInfo info = new ProcessStartInfo("cmd", "/c \"" + uninstallString + "\""); //这里处理cmd的提示信息
                // UseShellExecute must be false for RedirectStandardOutput and CreateNoWindow to
                // take effect.
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                Process uninstallProcess = new Process();
                uninstallProcess.StartInfo = info;
                uninstallProcess.EnableRaisingEvents = true;
                uninstallProcess.Exited += new EventHandler(uninstallExited);
                bool resualt = uninstallProcess.Start();
                Client.getInstance().showProcessWindow("正在卸载 " + game.m_chineseName + "！");
                if (resualt)
                {
                    game.status = GameStatus.Unstalling;
                }
                // The desktop shortcut is removed right after the uninstaller starts, without
                // waiting for its result.
                string deskPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string shortcutPath = deskPath + "\\" + game.gameName + ".url";
                if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                }
            }
            catch (Exception ex)
            {
                ErrorSevice.HandleException(ex);

            }

        }
        /// <summary>
        /// Asks WMI for processes whose parent is processId and returns the first one found,
        /// throwing when there is none; for id 1234 the query selects ProcessId from Win32_Process
        /// where ParentProcessId = 1234.
        /// </summary>
        private Process searchLanchProcess(int processId)
        {
            string strSql = string.Format("SELECT ProcessId FROM Win32_Process WHERE ParentProcessId = {0}", processId);
            ManagementObjectSearcher query = new ManagementObjectSearcher("root\\CIMV2", strSql);
            ManagementObjectCollection queryCollection = query.Get();
            ManagementObjectCollection.ManagementObjectEnumerator iter = queryCollection.GetEnumerator();
            if (!iter.MoveNext())
            {
                throw new Exception("Huh?");
            }
            ManagementBaseObject item = iter.Current;
            // WMI reports ProcessId as an unsigned 32-bit value, so it is unboxed as uint before
            // the cast to int.
            uint cpid = (uint)item["ProcessId"];
            return Process.GetProcessById((int)cpid);
        }

        /// <summary>
        /// Returns the first running process whose name matches exactly, or null. Process names
        /// carry no .exe extension, so pass "game" rather than "game.exe".
        /// </summary>
        private Process findProcess(string processName)
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes)
            {
                if (p.ProcessName == processName)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs when cmd exits. If the shell no longer reports the game installed, the game's data
        /// is cleared on the UI thread and the status returns to Initial; otherwise it stays
        /// Installed.
        /// </summary>
        void uninstallExited(object sender, EventArgs e)
        {
            try
            {
                if (!installed())
                {
                    if (game.m_installType == InstallType.GREEN)
                    {
                        // GREEN games are removed through deleteGameOperate with true as the
                        // second argument; other types only have their metafile deleted.
                        var d = new Action<Game, bool>(DownloadServer.getInstance().deleteGameOperate);
                        Application.Current.Dispatcher.Invoke(d, game, true);
                    }
                    else
                    {
                        var d = new Action<Game>(DownloadServer.getInstance().deleteMetafile);
                        Application.Current.Dispatcher.Invoke(d, game);
                    }
                    game.status = GameStatus.Initial;

                }
                else
                {
                    game.status = GameStatus.Installed;
                }
                Action operation = () =>
                {
                    Client.getInstance().closePrecessWindow();
                };

                // Closing the progress window goes through the dispatcher because this handler
                // runs off the UI thread.
                Application.Current.Dispatcher.Invoke(operation);
            }
            catch (Exception ex)
            {
                ErrorSevice.HandleException(ex);

            }

        }


        /// <summary>
        /// Launches the game exe and records its process id against gameId in the client's game
        /// process table; startExeProcess_Exited later returns the status to Installed.
        /// </summary>
        public void startExe()
        {
            Client.getInstance().showProcessWindow("正在启动 " + game.m_chineseName + "！");
            FileInfo exeFile = new FileInfo(gameShell.getExeFile());
            // The queued job does no work; the launch happens in its completion callback.
            App.httpSheduler.EnqueueNetworkJob(() => { }, (operation) =>
            {

                try
                {

                    if (!File.Exists(exeFile.FullName))
                    {
                        MessageBox.Show("找不到该游戏的可执行文件，请先检查游戏是否完全下载安装！不行的话，卸载重装可解决这个问题", "杉果游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        Process startExeProcess = new Process();
                        startExeProcess.StartInfo.FileName = exeFile.FullName;
                        startExeProcess.StartInfo.WorkingDirectory = exeFile.Directory.ToString();
                        // The handler and EnableRaisingEvents are both set before Start, so an
                        // early exit is still reported.
                        startExeProcess.Exited += new EventHandler(startExeProcess_Exited);
                        startExeProcess.EnableRaisingEvents = true;
                        bool resualt = startExeProcess.Start();
                        if (resualt)
                        {
                            game.status = GameStatus.Playing;
                            // The id is stored as a string key, so process 4321 maps "4321" to
                            // this gameId.
                            string gameProcessId = startExeProcess.Id.ToString();
                            Client.getInstance().gameProcessDic.Add(gameProcessId, gameId);
                        }
                        // Keeps the progress window up for five seconds; the finally block then
                        // closes it in every case.
                        System.Threading.Thread.Sleep(5000);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while starting ends here with the same generic message.
                    MessageBox.Show("该游戏启动失败，请先检查游戏是否完全下载安装！不行的话，卸载重装可解决这个问题", "杉果游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                }
                finally
                {
                    Client.getInstance().closePrecessWindow();
                }


            });





        }


        /// <summary>
        /// Sets the game back to Installed and logs a game-exit action under the community game id.
        /// </summary>
        void startExeProcess_Exited(object sender, EventArgs e)
        {
            game.status = GameStatus.Installed;
            UerActionLog.WriteUserActionLog(new UserAction(ActionType.ACTION_GAME_EXIT, game.m_CommunityGameID));
        }



        /// <summary>
        /// Runs the game exe with "/revoke" through cmd with no window. The path is quoted so
        /// spaces in it survive, and the whole command is quoted again, since cmd /c strips the
        /// outer quotes of a command that holds "(" or ")", as "Program Files (x86)" does. The
        /// status returns to Installed on exit, whatever the outcome.
        /// </summary>
        public void revoke()
        {
            try
            {

                FileInfo info = new FileInfo(gameShell.getExeFile());
                string args = "\"" + info.FullName + "\"" + "  /revoke";
                ProcessStartInfo pinfo = new ProcessStartInfo("cmd", "/c \"" + args + "\""); //这里处理cmd的提示信息
                pinfo.RedirectStandardOutput = true;
                pinfo.UseShellExecute = false;
                pinfo.CreateNoWindow = true;
                Process revokeProcess = new Process();
                revokeProcess.StartInfo = pinfo;
                revokeProcess.EnableRaisingEvents = true;
                revokeProcess.Exited += new EventHandler(procRevoke_Exited);
                bool resualt = revokeProcess.Start();
                if (resualt)
                {
                    game.status = GameStatus.Revoking;
                }

            }
            catch (Exception ex)
            {
                ErrorSevice.HandleException(ex);
            }
        }

        void procRevoke_Exited(object sender, EventArgs e)
        {
            game.status = GameStatus.Installed;
        }
    }
}
