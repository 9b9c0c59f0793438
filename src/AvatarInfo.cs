/*
 * Serializable pair of a version number and an address string; the parameterless constructor sets
 * version to INVALID (-1) and address to an empty string.
 */
using System;
namespace seldanix
{
    [System.Serializable]
	public class AvatarInfo
	{
		public const int INVALID = -1;

		public int version { get; set; }
        public string address { get; set; }

        public AvatarInfo()
		{
			version = INVALID;
			address = "";
		}

		public AvatarInfo(int ver,string _address)
		{
			version = ver;
            address = _address;
		}
	}
}
