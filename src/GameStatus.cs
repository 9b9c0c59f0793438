namespace seldanix
{
    /// <summary>
    /// States of a game, from first seen through install, play and revoke.
    /// </summary>
    public enum GameStatus
    {
        Initial,
        DownLoaded,
        Installing,
        Installed,
        Unstalling,
        Playing,
        Revoking
    }
}
