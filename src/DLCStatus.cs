namespace seldanix
{
    /// <summary>
    /// NONE means not purchased; DLCList derives purchased from it.
    /// </summary>
    public enum DLCStatus
    {
        NONE,
        PURCHASED,
        DOWNLOWDING,
        DOWNLOWDED,
        INSTALLED
    }
}
