/*
 * Wraps a per-game plugin assembly loaded at run time and forwards each call to it by reflection.
 * The constructor loads the DLL and creates the plugin object once. Every method then looks up a
 * public method by name on that stored type and invokes it on the stored instance. Where a method
 * does so, it joins the plugin's answer onto the game's folder under the download directory.
 */
using System;
using System.Reflection;

namespace seldanix
{
    public class GreenGameShell:IGameShell
    {
        string gameId = null;
        string gameName = null;
        object instanceGameShell = null;
        Type type = null;
        public GreenGameShell(string _gameId, string _gameName)
        {
            this.gameId = _gameId;
            this.gameName = _gameName;
            // Both the DLL and the ini passed to the plugin's constructor are named from the game
            // id; for example, id 7 gives GameShell_7.dll and 7.ini in gameShellDir.
            Assembly assembly = Assembly.LoadFile(UserDir.gameShellDir + "\\GameShell_" + this.gameId + ".dll");

            this.type = assembly.GetType("GameShellDll.GameShell");

            this.instanceGameShell = Activator.CreateInstance(type,UserDir.gameShellDir + "\\" + this.gameId + ".ini");

            
        }

        public string getExeFile()
        {
            MethodInfo method = this.type.GetMethod("getExeFile");
            string exeFile = (string)method.Invoke(this.instanceGameShell,null);
            string exeFileAll;
            
            // A non-null result is taken as relative to the game's folder, so "bin\run.exe" for
            // game Foo becomes <downloadGameDir>\Foo\bin\run.exe. Null means the plugin supplies
            // an absolute path instead, which is returned unchanged.
            if (exeFile != null)
            {
                exeFileAll = UserDir.downloadGameDir.ToString() + "\\" + this.gameName + "\\" + exeFile;
            }
            else
            {//执行无参方法getAbsoluteExeFile()
                method = this.type.GetMethod("getAbsoluteExeFile");
                exeFileAll = (string)method.Invoke(this.instanceGameShell, null);
            }

            return exeFileAll;
        }

        public bool installed()
        {
            MethodInfo method = this.type.GetMethod("installed");
            return (bool)method.Invoke(this.instanceGameShell, null);
        }

        public string getInstallSource()
        {
            MethodInfo method = this.type.GetMethod("getInstallSource");
            string installSource = (string)method.Invoke(this.instanceGameShell, null);           
            // Unlike getUninstallString, the install source is always joined onto the game's
            // folder.
            return UserDir.downloadGameDir.ToString() + "\\" + this.gameName + "\\" + installSource;
        }
        public string getUninstallString()
        {
			MethodInfo method = this.type.GetMethod("getUninstallString");
            string uninstallString = (string)method.Invoke(this.instanceGameShell, null);           
            return uninstallString;
        }
    }
}
