/*
 * Edits and reads key=value entries of one .ini file, matching section and key names without
 * regard to case. Each call reads the whole file again with the system's default code page, and a
 * write saves the whole file back, so only the path is kept between calls. Lines before the first
 * section header are never matched, and a line that starts with '=' has no key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace seldanix.Ini
{
    /// <summary>
    /// Reads and writes an .ini file ([section] then key=value lines) in managed code. A missing
    /// file, section or key reads as "".
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Replaces the key's line in the first matching section. If the key isn't there, it adds
        /// Key=Value after that section's last non-empty line; if the section isn't there, it
        /// appends a new section at the end. For ["[a]","x=1","","[b]"] and (a, y, 2): the header
        /// sets insertAt to 1, x=1 moves it to 2, and [b] stops the loop, giving
        /// ["[a]","x=1","y=2","","[b]"].
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.Default)) : new List<string>();
            int sectionLine = -1;
            int insertAt = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    // A header after the matched section ends it, so a later repeat of that
                    // section is never edited.
                    if (sectionLine >= 0)
                    {
                        break;
                    }
                    if (string.Equals(line.Trim('[', ']'), Section, StringComparison.OrdinalIgnoreCase))
                    {
                        sectionLine = i;
                        insertAt = i + 1;
                    }
                }
                else if (sectionLine >= 0)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The line is rebuilt from Key as passed, so its case and spacing replace
                        // the old ones.
                        lines[i] = Key + "=" + Value;
                        File.WriteAllLines(path, lines, Encoding.Default);
                        return;
                    }
                    if (line != "")
                    {
                        insertAt = i + 1;
                    }
                }
            }
            if (sectionLine < 0)
            {
                lines.Add("[" + Section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, Key + "=" + Value);
            File.WriteAllLines(path, lines, Encoding.Default);
        }

        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(path, Encoding.Default))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    // Each header resets inSection, so a section repeated further down is searched
                    // too; the first match wins, and its value is trimmed.
                    inSection = string.Equals(line.Trim('[', ']'), Section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
            }
            return "";
        }
    }
}
