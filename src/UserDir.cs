/*
 * Defines the client's working folders and file paths and prepares them on disk. Every path is
 * resolved under the current directory once, when the class is first used, so a later change of
 * the current directory does not move them. check creates each missing folder and collects the
 * existing game download folders. dowloadIniFileCheck creates or updates the download settings
 * file in the Download folder.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using seldanix.Ini;

namespace seldanix
{
    class UserDir
    {
        public static DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()+"\\userInfo\\");
        public static DirectoryInfo imageDir = new DirectoryInfo(Directory.GetCurrentDirectory()+"\\DownloadImages2");

        public static DirectoryInfo downloadDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\Download");
        /// <summary>
        /// Filled by check with the subfolders of Download\Game; each call appends again without
        /// clearing the list.
        /// </summary>
        public static List<DirectoryInfo> currentGameDirs = new List<DirectoryInfo>();
        public static DirectoryInfo downloadGameDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\Download\\Game");
        public static DirectoryInfo downloadMetaDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\Download\\Meta");
        public static DirectoryInfo gameShellDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\GameShell");

        public static DirectoryInfo gameInfo = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\GameInfo");

        public static DirectoryInfo backupDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\backup");

        public static DirectoryInfo saveDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\Save");

        public static DirectoryInfo localGameDirInfo = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\LocalGameInfo\\");

        public static string localGameListPathString = Path.Combine(localGameDirInfo.ToString(), "gamelist.json");
        public static DirectoryInfo ScreenShotDir = new DirectoryInfo(Directory.GetCurrentDirectory() + "\\ScreenShot\\");
        public static string ScreenShotDirString = ScreenShotDir.ToString();

        public static string localGameListIncPathString = Path.Combine(localGameDirInfo.ToString(), "gamelist_inc.json");

        /// <summary>
        /// Resolved as a relative URI against railsServerUrl. A base ending in "/" keeps its last
        /// path segment, while a base without a trailing slash has that segment replaced by
        /// gamelist_inc.json. A setting that is not a valid absolute URI makes the first use of
        /// UserDir throw.
        /// </summary>
        public static string localGameListIncUrlString = (new Uri(new Uri(Properties.Settings.Default.railsServerUrl), "gamelist_inc.json")).ToString();

        /// <summary>
        /// DirectoryInfo.Create also makes any missing parent folders, so each folder here is
        /// created even if its parent is absent.
        /// </summary>
        public static void check()
        {
            if (!dir.Exists)
            {
                dir.Create();
            }
            if (!imageDir.Exists)
            {
                imageDir.Create();
            }
            if (!downloadDir.Exists)
            {
                downloadDir.Create();
            }
            if (!downloadGameDir.Exists)
            {
                downloadGameDir.Create();
            }
            if (!downloadMetaDir.Exists)
            {
                downloadMetaDir.Create();
            }
            if (!gameShellDir.Exists)
            {
                gameShellDir.Create();
            }
            if (!gameInfo.Exists)
            {
                gameInfo.Create();
            }
            if (!backupDir.Exists)
            {
                backupDir.Create();
            }
            if (!saveDir.Exists)
            {
                saveDir.Create();
            }
            if (!localGameDirInfo.Exists)
            {
                localGameDirInfo.Create();
            }
            // Only direct subfolders are collected.
            DirectoryInfo[] directorys = downloadGameDir.GetDirectories();
            foreach (DirectoryInfo directory in directorys)
            {
                currentGameDirs.Add(directory);
            }
        }

        /// <summary>
        /// A missing Setting.ini gets the full default set; an existing one only has
        /// Network/ServerAddr refreshed from the settings, so its other values are kept.
        /// </summary>
        public static void dowloadIniFileCheck()
        {
            FileInfo iniFile = new FileInfo(downloadDir + "\\Setting.ini");
            if (!iniFile.Exists)
            {
                initIniFile(iniFile);
            }
            else
            {
                writeSeverAddr(iniFile);
            }
        }

        private static void writeSeverAddr(FileInfo file)
        {
            IniFile ini = new IniFile(file.FullName);
            ini.IniWriteValue("Network", "ServerAddr", Properties.Settings.Default.downloadSever);
        }

        /// <summary>
        /// Values are written as strings. MetDir and ContentDir point at the Meta and Game folders
        /// beside the ini, the same folders as downloadMetaDir and downloadGameDir.
        /// </summary>
        private static void initIniFile(FileInfo file)
        {
            IniFile ini = new IniFile(file.FullName);
            ini.IniWriteValue("Network", "ListenPort", "9876");
            ini.IniWriteValue("Network", "ServerPort", "54668");
            ini.IniWriteValue("Network", "ServerAddr", Properties.Settings.Default.downloadSever);
            ini.IniWriteValue("Network", "MetDir", file.Directory + "\\Meta");
            ini.IniWriteValue("Network", "ContentDir", file.Directory + "\\Game");
            ini.IniWriteValue("Connection", "MaxUpload", "256");
            ini.IniWriteValue("Connection", "MaxDownload", "1024");
            ini.IniWriteValue("Connection", "MaxPeerCount", "16");
            ini.IniWriteValue("Connection", "SendBufSize", "64");
            ini.IniWriteValue("Connection", "RecvBufSize", "64");
            ini.IniWriteValue("Connection", "MaxUploadQueueCount", "3");
            ini.IniWriteValue("Connection", "PacketScaleSize", "8");
            ini.IniWriteValue("Connection", "MinPacketCount", "2");
            ini.IniWriteValue("Connection", "MaxPacketCount", "128");
            ini.IniWriteValue("Connection", "PtopConnectionTimeout", "300001");
            ini.IniWriteValue("Connection", "PtopConnectionStale", "8001");
            ini.IniWriteValue("Connection", "ServerConnectionTimeout", "120001");
            ini.IniWriteValue("Connection", "ServerConnectionRetry", "30001");
            ini.IniWriteValue("Connection", "ServerConnectionStale", "40001");
        }
    }
}
