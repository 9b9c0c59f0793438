/*
 * Reads one registry value from a path that begins with its hive name.
 */
using Microsoft.Win32;

namespace seldanix.addition
{
    class RegistryHelper
    {
        /// <summary>
        /// Reads valueName under a full key path such as HKEY_LOCAL_MACHINE\SOFTWARE\Maker\Game;
        /// null when the key or the value is absent.
        /// </summary>
        public static object GetRegistryValue(string keyPath, string valueName)
        {
            // The text before the first backslash is the hive. With no backslash, the whole path
            // is taken as the hive and the subkey is empty.
            int split = keyPath.IndexOf('\\');
            string hive = split < 0 ? keyPath : keyPath.Substring(0, split);
            string subKey = split < 0 ? "" : keyPath.Substring(split + 1);
            RegistryKey root;
            // Matching ignores case. Any other name, such as HKEY_USERS or a misspelled hive,
            // falls back to HKEY_LOCAL_MACHINE. For example, HKCU\Software\X opens Software\X
            // under the current user.
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    root = Registry.CurrentUser;
                    break;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    root = Registry.ClassesRoot;
                    break;
                default:
                    root = Registry.LocalMachine;
                    break;
            }
            // The key is opened read-only and disposed after the read.
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }
    }
}
