/*
 * Loads and saves the remembered login as XML at userFile. readFile deserializes a User and
 * decrypts its password through MemoryPassword. saveFile serializes the given User as it stands,
 * so UserPassword reaches the disk in whatever form the caller put it.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using seldanix.Configuration;

namespace seldanix.Service
{
    /// <summary>
    /// The saved user in userInfo\user.xml. readFile gives the password decrypted, and an empty
    /// User when there is no file or it can't be read.
    /// </summary>
    class UserSettingFile
    {
        public static string userFile = UserDir.dir + "user.xml";

        public static User readFile()
        {
            try
            {
                if (File.Exists(userFile))
                {
                    using (FileStream fs = File.OpenRead(userFile))
                    {
                        User user = (User)new XmlSerializer(typeof(User)).Deserialize(fs);
                        // An empty password means none was remembered, so it is left as is and not
                        // passed to the decrypter.
                        if (!String.IsNullOrEmpty(user.UserPassword))
                        {
                            user.UserPassword = MemoryPassword.DecryptDES(user.UserPassword);
                        }
                        return user;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure to open, parse or decrypt is logged and falls through to an empty
                // User, the same result as a missing file.
                ErrorLog.WriteErrorLog(e);
            }
            return new User();
        }

        public static bool saveFile(User user)
        {
            // The folder is created on first save. Failures here or while writing are not caught
            // and reach the caller.
            if (!UserDir.dir.Exists)
            {
                UserDir.dir.Create();
            }
            using (FileStream fs = File.Create(userFile))
            {
                new XmlSerializer(typeof(User)).Serialize(fs, user);
            }
            // Returns true whenever it gets here; a failure surfaces as an exception, never as
            // false.
            return true;
        }
    }
}
