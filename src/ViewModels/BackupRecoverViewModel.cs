/*
 * Dialog screen that copies one game's folder between the download area and a folder the user
 * picks. The constructor fixes the mode through Title, and browse updates Path from a folder
 * dialog. backupRecover checks the paths, then startBackupRecoverTask closes the screen, copies on
 * a background task and reports the result on the UI context. A successful restore also re-checks
 * the game.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Caliburn.Micro;
using System.Windows;
using System.IO;
using seldanix.Service;
using System.Windows.Threading;
using System.Threading.Tasks;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

namespace seldanix.ViewModels
{
    class BackupRecoverViewModel:Caliburn.Micro.Screen
    {
        private FolderBrowserDialog openFolderDialog;

        private string title;
        private string description;
        private string path;
        /// <summary>
        /// Title doubles as the mode flag: backupRecover and the restore step compare it with these
        /// two strings.
        /// </summary>
        private readonly string backupString = "备份";
        private readonly string recoverString = "恢复";

        private string gameName;

        public BackupRecoverViewModel(string _gameName,bool isBackup)
        {
            gameName = _gameName;
            if (isBackup)
            {
                Title = backupString;
                Description = "请选择备份目标文件夹";
            }
            else
            {
                Title=recoverString;
                Description = "请选择游戏恢复的来源文件夹";
            }
            openFolderDialog = new FolderBrowserDialog();
            // Path starts at the backup folder, so it is non-null until it is set otherwise.
            openFolderDialog.SelectedPath = UserDir.backupDir.ToString();
            Path = openFolderDialog.SelectedPath;
        }

        public string Title { get { return title; } set { title = value; NotifyOfPropertyChange(() => Title); } }
        public string Description { get { return description; } set { description = value; NotifyOfPropertyChange(() => Description); } }
        public string Path { get { return path; } set { path = value; NotifyOfPropertyChange(() => Path); } }
        public void browse()
        {

            if (openFolderDialog.ShowDialog() ==
            System.Windows.Forms.DialogResult.OK)
            {
                // Cancelling the dialog keeps the previous Path.
                Path = openFolderDialog.SelectedPath;
            }


        }

        /// <summary>
        /// Must be called on a thread that has a synchronization context, normally the UI thread:
        /// FromCurrentSynchronizationContext throws without one, and the continuation runs the
        /// message boxes there.
        /// </summary>
        private void startBackupRecoverTask(string sourcePath, string dirPath, string processWindowString, string faultString, string successString)
        {

            // The screen closes before copying starts, so results are reported only by message
            // box.
            TryClose();
            Client.getInstance().showProcessWindow(processWindowString);
            Task.Factory.StartNew(() =>
            {
                ClientFileOperate.CopyDir(sourcePath, dirPath);
            }).ContinueWith(ant =>
            {
                Client.getInstance().closePrecessWindow();
                if (ant.Exception != null)
                {
                    ErrorSevice.WirteExceptionToFile(ant.Exception);
                    MessageBox.Show(faultString, "杉果游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                }
                else
                {

                    MessageBox.Show(successString, "杉果游戏", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (Title == recoverString)
                    {
                        // After a restore, the game named gameName is looked up in the client's
                        // list and re-checked; First throws if nothing matches.
                        GameManager.getInstance().checkGame(Client.getInstance().m_gameList.First(x => x.gameName == gameName));
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());

        }


        public void backupRecover()
        {

            if (Path == null)
            {
                MessageBox.Show("您还没选择路径", "杉果游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }


            string gameDir = UserDir.downloadGameDir + "\\" + gameName;
            if (Title == backupString)
            {
                // A backup lands in a subfolder named after the game, so Path D:\bak gives
                // D:\bak\Foo for game Foo.
                string newPathString = Path + "\\" + gameName;

                if (Directory.Exists(gameDir))
                {
                    startBackupRecoverTask(gameDir, newPathString, "正在备份 " + gameName, "遇到错误，备份失败", "备份成功");
                }
                else
                {
                    MessageBox.Show("该游戏文件不存在", "杉果游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                // A restore source must exist and end with the game name as a plain suffix, so for
                // game Foo both ...\Foo and ...\MyFoo pass.
                if (Directory.Exists(Path) && Path.EndsWith(gameName))
                {
                    startBackupRecoverTask(Path, gameDir, "正在恢复 " + gameName, "遇到错误，恢复失败", "恢复成功");

                }
                else
                {
                    MessageBox.Show("该游戏备份文件不存在", "杉果游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }
    }
}
