namespace seldanix.Framework
{
    /// <summary>
    /// The main window after login: MEF exports MainViewModel under this contract.
    /// </summary>
    public interface IMainWindow
    {
    }
}
