/*
 * Serializable holder of a game's id, executable version and digest, shell and ini versions and
 * executable file; the one-argument constructor fills in only the game id.
 */
using System;

namespace seldanix
{
    /// <summary>
    /// 定义将游戏信息通过http传回给服务端的数据结构
    /// </summary>
    [Serializable]
    public class GameInfo
    {
        public String gameID { get; set; }

        public String exeVersion { get; set; }

        public String exeDigest { get; set; }

        public String gameShellVersion { get; set; }

        public String iniFileVersion { get; set; }

        public String exeFile { get; set; }

        public GameInfo()
        {
        }
        public GameInfo(String _gameID)
        {
            gameID = _gameID;
        }

        
    }
}
