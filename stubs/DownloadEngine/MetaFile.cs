// Stand-in for the peer-to-peer download engine's metafile, written for this project: the list of
// one game's files for one patch version, as the StoreServer computes it from the files it hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DownloadEngine
{
    /// <summary>
    /// Text, one entry a line:
    ///     game &lt;gameId&gt; &lt;patchVer&gt;
    ///     &lt;sha1 hex&gt; &lt;size&gt; &lt;relative path with '/'&gt;
    /// </summary>
    public class MetaFile
    {
        public class Entry
        {
            public string Sha1;
            public long Size;
            public string Path;
        }

        public string GameId;
        public int PatchVer;
        public List<Entry> Files = new List<Entry>();

        public long TotalSize
        {
            get
            {
                long total = 0;
                foreach (Entry entry in Files) total += entry.Size;
                return total;
            }
        }

        /// <summary>
        /// The metafile's content, or null when it is not one.
        /// </summary>
        public static MetaFile Parse(string text)
        {
            MetaFile meta = new MetaFile();
            string[] lines = text.Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0) return null;
            string[] head = lines[0].Split(' ');
            if (head.Length != 3 || head[0] != "game" || !int.TryParse(head[2], out meta.PatchVer)) return null;
            meta.GameId = head[1];
            for (int i = 1; i < lines.Length; i++)
            {
                string[] parts = lines[i].Split(new[] { ' ' }, 3);
                Entry entry = new Entry();
                if (parts.Length != 3 || parts[0].Length != 40 || !long.TryParse(parts[1], out entry.Size) || parts[2].Contains(".."))
                {
                    return null;
                }
                entry.Sha1 = parts[0].ToLowerInvariant();
                entry.Path = parts[2];
                meta.Files.Add(entry);
            }
            return meta;
        }

        /// <summary>
        /// The metafile of the files under dir (what the file host serves for that game and patch).
        /// </summary>
        public static MetaFile FromFolder(string dir, string gameId, int patchVer)
        {
            MetaFile meta = new MetaFile { GameId = gameId, PatchVer = patchVer };
            string root = System.IO.Path.GetFullPath(dir).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            List<string> files = new List<string>(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                meta.Files.Add(new Entry
                {
                    Sha1 = Sha1Of(file),
                    Size = new FileInfo(file).Length,
                    Path = file.Substring(root.Length).Replace(System.IO.Path.DirectorySeparatorChar, '/')
                });
            }
            return meta;
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder("game " + GameId + " " + PatchVer + "\n");
            foreach (Entry entry in Files)
            {
                text.Append(entry.Sha1).Append(' ').Append(entry.Size).Append(' ').Append(entry.Path).Append('\n');
            }
            return text.ToString();
        }

        public static string Sha1Of(string file)
        {
            using (SHA1 sha1 = SHA1.Create())
            using (FileStream stream = File.OpenRead(file))
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in sha1.ComputeHash(stream)) hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
