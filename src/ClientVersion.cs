using System;

namespace seldanix
{
    /// <summary>
    /// major.minor.build of a client; url is where the server keeps that version's setup.
    /// </summary>
    public class ClientVersion
    {
        public int major;
        public int minor;
        public int build;
        public string url;

        public ClientVersion(int _major, int _minor, int _build, string _url = null)
        {
            major = _major;
            minor = _minor;
            build = _build;
            url = _url;
        }

        /// <summary>
        /// Version.Build is -1 when the version was parsed from two parts, so such a version
        /// compares older than x.y.0.
        /// </summary>
        public ClientVersion(Version version) : this(version.Major, version.Minor, version.Build)
        {
        }

        /// <summary>
        /// Compares part by part: 1.10.0 is not older than 1.9.5, because 10 &gt; 9 decides before
        /// build is looked at.
        /// </summary>
        public bool oldThan(ClientVersion other)
        {
            if (major != other.major) return major < other.major;
            if (minor != other.minor) return minor < other.minor;
            return build < other.build;
        }

        public override string ToString()
        {
            return major + "." + minor + "." + build;
        }
    }
}
