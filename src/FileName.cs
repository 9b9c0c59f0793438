/*
 * Builds per-game file names from a game id: for id "abc", the results are "GameShell_abc.dll" and
 * "abc.ini".
 */
using System.Web;

namespace seldanix
{
    class FileName
    {
        private const string gameShell = "GameShell_";

        public static string getGameShellName(string gameId)
        {
            return gameShell+gameId+".dll";
        }
        public static string getGameIniName(string gameId)
        {
            return gameId + ".ini";
        }
    }
}
