/*
 * A plain pair of a game ID and a shell version string; the parameterless constructor starts both
 * as empty strings rather than null.
 */
using System;
using seldanix.Configuration;
using System.Runtime.Serialization.Formatters.Binary;
using Jayrock.Json; /* for JsonObject */

namespace seldanix
{
    class GameShellVersion
    {
        public String gameID;
        public String version;
        public GameShellVersion()
        {
            this.gameID = "";
            this.version = "";
        }

        public GameShellVersion(String _gameID, String _version)
        {
            this.gameID = _gameID;
            this.version = _version;
        }
    }

}
