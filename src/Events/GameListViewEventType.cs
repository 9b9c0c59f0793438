namespace seldanix.Events
{
    /// <summary>
    /// Which list the game list page shows.
    /// </summary>
    enum GameListViewEventType
    {
        AllGamesView,
        LatestGamesView
    }
}
