using System;

namespace seldanix.Service
{
    class DownloadFileServer
    {
        public static bool searchMetaFile(string gameName, int patchVer)
        {
            throw new NotImplementedException("see issue 6");
        }
    }
}
