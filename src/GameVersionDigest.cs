using System.Runtime.Serialization;

namespace seldanix
{
    /// <summary>
    /// A record of GameVersionDigestList: a game's exe version and digest.
    /// </summary>
    [DataContract]
    class GameVersionDigest
    {
        [DataMember]
        public string gameID;
        [DataMember]
        public string exeVersion;
        [DataMember]
        public string exeDigest;
    }
}
