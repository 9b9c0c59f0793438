namespace seldanix.Framework
{
    /// <summary>
    /// A page of the game manager: all games, latest games, downloads or local games.
    /// </summary>
    public interface IGameWorkSpace
    {
    }
}
