/*
 * Wraps a per-game plug-in assembly and forwards IGameShell calls to it through reflection. The
 * constructor loads GameShell_<id>.dll from the game-shell directory, finds the type
 * GameShellDll.GameShell and creates it with the path of the game's .ini file. Each method then
 * looks up a method on that type by name, invokes it with no arguments and casts the result.
 */
using System;
using System.Reflection;
namespace seldanix
{
    class InstallGameShell:IGameShell
    {        

        private string gameId;
        private string gameName;


        private Object instanceGameShell;
        private Type type;
        
        public InstallGameShell(string _gameId, string _gameName)
        {
            this.gameId = _gameId;
            this.gameName = _gameName;

            // Nothing here catches, so a missing DLL, or a missing type (GetType returns null),
            // makes the constructor throw.
            Assembly assembly = Assembly.LoadFile(UserDir.gameShellDir + "\\" + "GameShell_" + this.gameId + ".dll");
            type = assembly.GetType("GameShellDll.GameShell");

            string iniFile = UserDir.gameShellDir + "\\" + this.gameId + ".ini";
            instanceGameShell = Activator.CreateInstance(type, new object[] { iniFile });
        }

        public bool installed()
        {
            // Exceptions thrown inside the plug-in reach the caller wrapped in a
            // TargetInvocationException.
            MethodInfo method = type.GetMethod("installed");
            return (bool)method.Invoke(instanceGameShell, null);
        }

        public string getExeFile()
        {
            MethodInfo method = type.GetMethod("getExeFile");
            string exeFile = (string)method.Invoke(instanceGameShell, null);
            method = type.GetMethod("getInstallPath");
            string installPath = (string)method.Invoke(instanceGameShell, null);
            // Joins the plug-in's install path and exe name with a backslash; for example,
            // C:\Games\X and x.exe give C:\Games\X\x.exe.
            return installPath + "\\" + exeFile;
        }

        public string getInstallSource()
        {

            MethodInfo method = type.GetMethod("getInstallSource");
            string installSource = (string)method.Invoke(instanceGameShell, null);

            // The install source is resolved inside the download directory, in a folder named
            // after the game name rather than the ID.
            return UserDir.downloadGameDir.ToString()+"\\" + gameName+"\\" + installSource;
        }

        public string getUninstallString()
        {
            MethodInfo method = type.GetMethod("getUninstallString");
            return (string)method.Invoke(instanceGameShell, null);

        }

        
    }
}
