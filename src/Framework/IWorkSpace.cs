namespace seldanix.Framework
{
    /// <summary>
    /// A page that the main window's conductor shows: the store browser or the game manager.
    /// </summary>
    public interface IWorkSpace
    {
    }
}
