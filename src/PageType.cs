namespace seldanix
{
    /// <summary>
    /// The value is the main window's tab index: store 0, game manager 1, news 2.
    /// </summary>
    enum PageType
    {
        StorePage = 0,
        GameManagerPage = 1,
        NewsPage = 2,
        NullPage = -1
    }

    /// <summary>
    /// CommonType is a new page to record in the history; OtherType a move through the history.
    /// </summary>
    enum NavType
    {
        CommonType,
        OtherType
    }
}
