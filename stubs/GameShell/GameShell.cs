// Stand-in for a game's install plug-in GameShell_<id>.dll, which the client loads by reflection
// (GreenGameShell, InstallGameShell). One build serves every game: it answers from the game's
// .ini, whose [Shell] section names the game's files:
//   gameDir     the downloaded game's folder (relative paths are taken from the .ini's folder)
//   setup       the installer in gameDir (a green game has none: its exe is its install source)
//   installPath where the installer puts the game; none for a green game, which runs in gameDir
//   exe         the game's exe, in installPath or else in gameDir
//   exePath     instead of exe: the exe's own path (e.g. a DLC that lives in its base game's folder)
using System;
using System.Collections.Generic;
using System.IO;

namespace GameShellDll
{
    public class GameShell
    {
        private readonly string iniDir;
        private readonly Dictionary<string, string> shell = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public GameShell(string iniPath)
        {
            iniDir = Path.GetDirectoryName(iniPath);
            bool inShell = false;
            foreach (string raw in File.ReadAllLines(iniPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    inShell = string.Equals(line, "[Shell]", StringComparison.OrdinalIgnoreCase);
                }
                else if (inShell && line.IndexOf('=') > 0)
                {
                    shell[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
        }

        private string value(string key)
        {
            string text;
            return shell.TryGetValue(key, out text) && text != "" ? text : null;
        }

        private string fullPath(string key)
        {
            string path = value(key);
            return path == null ? null : Path.GetFullPath(Path.Combine(iniDir, path));
        }

        /// <summary>
        /// The exe relative to the download folder (green) or to getInstallPath (installed); null
        /// when the .ini names it by exePath instead, so that getAbsoluteExeFile answers.
        /// </summary>
        public string getExeFile()
        {
            return value("exe");
        }

        public string getAbsoluteExeFile()
        {
            return fullPath("exePath") ?? Path.Combine(getInstallPath(), value("exe"));
        }

        public string getInstallPath()
        {
            return fullPath("installPath") ?? fullPath("gameDir");
        }

        public bool installed()
        {
            return File.Exists(getAbsoluteExeFile());
        }

        /// <summary>
        /// The installer relative to the download folder.
        /// </summary>
        public string getInstallSource()
        {
            return value("setup") ?? value("exe");
        }

        /// <summary>
        /// A command for "cmd /c": removes the installed folder, or a green game's exe.
        /// </summary>
        public string getUninstallString()
        {
            if (value("installPath") != null)
            {
                return "rd /s /q \"" + getInstallPath() + "\"";
            }
            return "del /f /q \"" + getAbsoluteExeFile() + "\"";
        }
    }
}
