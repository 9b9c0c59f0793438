using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using seldanix.Service;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

namespace seldanix
{
    /// <summary>
    /// Runs a downloaded DLC's installer.
    /// </summary>
    public class DlcLancher
    {
        public DLC dlc;

        public DlcLancher(DLC _dlc)
        {
            dlc = _dlc;
        }

        /// <summary>
        /// Like Lancher.startSetup: the installer that the DLC's plug-in names, in its own folder;
        /// when it exits, the plug-in tells whether the DLC is now installed. A green DLC is
        /// installed as soon as its files are downloaded.
        /// </summary>
        public void startSetup()
        {
            try
            {
                Lancher lancher = dlc.getGame().getLancher();
                if (lancher.installed())
                {
                    // 绿色DLC：下载到本体目录里就已装好，没有安装程序可运行
                    dlc.dlcStatus = DLCStatus.INSTALLED;
                    return;
                }
                Client.getInstance().showProcessWindow("正在启动 " + dlc.title + " 安装程序...");
                if (!File.Exists(lancher.setupFile))
                {
                    MessageBox.Show("找不到该DLC的安装文件，请检查DLC是否完整下载", "星河游戏", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    Process setupProcess = new Process();
                    setupProcess.StartInfo.FileName = lancher.setupFile;
                    setupProcess.StartInfo.WorkingDirectory = new FileInfo(lancher.setupFile).Directory.ToString();
                    setupProcess.EnableRaisingEvents = true;
                    setupProcess.Exited += (sender, e) =>
                    {
                        dlc.dlcStatus = lancher.installed() ? DLCStatus.INSTALLED : DLCStatus.DOWNLOWDED;
                    };
                    setupProcess.Start();
                }
                Client.getInstance().closePrecessWindow();
            }
            catch (Exception ex)
            {
                Client.getInstance().closePrecessWindow();
                ErrorSevice.HandleException(ex);
            }
        }
    }
}
