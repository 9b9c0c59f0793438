namespace seldanix
{
    /// <summary>
    /// How a game is installed, from the store's "installType" text (see InstallTypeHelper).
    /// </summary>
    public enum InstallType
    {
        NULL,
        GREEN,
        SIMPLE,
        CODE,
        PRESELL
    }
}
