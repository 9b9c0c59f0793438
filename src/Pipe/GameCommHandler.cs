namespace seldanix.Pipe
{
    /// <summary>
    /// Answers the data part of one pipe request of its type (function or callback).
    /// </summary>
    interface GameCommHandler
    {
        string handle(string data);
    }
}
