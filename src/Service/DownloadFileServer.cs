using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace seldanix.Service
{
    /// <summary>
    /// The metafiles in Download\Meta: one a game and patch version, named &lt;gameName&gt;_&lt;patchVer&gt;.met.
    /// </summary>
    class DownloadFileServer
    {
        public static string metaFileName(string gameName, int patchVer)
        {
            return gameName + "_" + patchVer + ".met";
        }

        /// <summary>
        /// The game's metafiles by patch version.
        /// </summary>
        public static SortedDictionary<int, string> findMetaFiles(string gameName)
        {
            SortedDictionary<int, string> result = new SortedDictionary<int, string>();
            UserDir.downloadMetaDir.Refresh();
            if (UserDir.downloadMetaDir.Exists)
            {
                foreach (FileInfo file in UserDir.downloadMetaDir.GetFiles(gameName + "_*.met"))
                {
                    int ver;
                    if (int.TryParse(Path.GetFileNameWithoutExtension(file.Name).Substring(gameName.Length + 1), out ver))
                    {
                        result[ver] = file.Name;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The metafile's name for that patch version, or for patch 0 the one of the highest patch;
        /// null when there is none.
        /// </summary>
        public static string findMetaFile(string gameName, int patchVer)
        {
            SortedDictionary<int, string> metaFiles = findMetaFiles(gameName);
            string name;
            if (patchVer == 0)
            {
                return metaFiles.Count == 0 ? null : metaFiles.Last().Value;
            }
            return metaFiles.TryGetValue(patchVer, out name) ? name : null;
        }

        /// <summary>
        /// Whether the metafile is there; patch 0 means any patch version.
        /// </summary>
        public static bool searchMetaFile(string gameName, int patchVer)
        {
            return findMetaFile(gameName, patchVer) != null;
        }
    }
}
