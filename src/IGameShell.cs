namespace seldanix
{
    /// <summary>
    /// A game's install plug-in, GameShell_&lt;id&gt;.dll, as Lancher calls it.
    /// </summary>
    public interface IGameShell
    {
        bool installed();
        string getExeFile();
        string getInstallSource();
        string getUninstallString();
    }
}
