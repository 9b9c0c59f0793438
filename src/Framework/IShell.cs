namespace seldanix.Framework
{
    /// <summary>
    /// The first window: MEF exports LoginViewModel under this contract.
    /// </summary>
    public interface IShell
    {
    }
}
