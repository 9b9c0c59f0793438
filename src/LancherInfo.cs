using System;

namespace seldanix
{
    /// <summary>
    /// A record of LancherInfoFile: the game and the exe its launcher starts.
    /// </summary>
    [Serializable]
    public class LancherInfo
    {
        public string gameId;
        public string exeFile;
    }
}
