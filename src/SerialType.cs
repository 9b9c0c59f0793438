namespace seldanix
{
    /// <summary>
    /// The platform a serial is for, as Serial's type names tell.
    /// </summary>
    public enum SerialType
    {
        STEAM,
        SECUROM
    }
}
