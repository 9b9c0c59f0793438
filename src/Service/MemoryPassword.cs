/*
 * Encrypts a password string as UTF-8 with DES under a fixed 8-byte key and IV, and returns
 * Base64. DecryptDES reverses each step, so only text made by EncryptDES decrypts back. DES takes
 * exactly 8-byte keys and IVs, and the two 8-character ASCII strings give that.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace seldanix.Service
{
    /// <summary>
    /// DES for the password kept in the saved user file.
    /// </summary>
    class MemoryPassword
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("sLdX2k8q");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("q8k2XdLs");

        public static string EncryptDES(string plain)
        {
            using (DES des = DES.Create())
            using (ICryptoTransform encryptor = des.CreateEncryptor(Key, IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(plain);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecryptDES(string cipher)
        {
            using (DES des = DES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(Key, IV))
            {
                // Input that isn't Base64, or wasn't made with this key, throws instead of
                // returning text.
                byte[] data = Convert.FromBase64String(cipher);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
