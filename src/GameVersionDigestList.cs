/*
 * Keeps a list of game version digests that is saved to and loaded from a file under the user
 * directory with DataContractSerializer. readFromFile appends the saved entries, writeToFile
 * replaces the file with the current contents, and find looks up an entry by game ID.
 */
namespace seldanix
{
    using System;
    using System.Collections.Generic;
    using Hardcodet.Wpf.TaskbarNotification;
    using System.Windows;
    using System.IO;
    using Configuration;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Windows.Forms;
    [Serializable]
    class GameVersionDigestList :List<GameVersionDigest>
    {

        public void readFromFile()
        {
            // OpenOrCreate creates an empty file if none exists, and a zero-length file loads
            // nothing.
            using (Stream stream = File.Open(UserDir.dir + "/gameVersionDigest.bin", FileMode.OpenOrCreate))
            {
                if (stream.Length != 0)
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(List<GameVersionDigest>));
                    List<GameVersionDigest> tempList;
                    // A malformed or unreadable file leaves the list unchanged. Entries are
                    // appended to what the list already holds, and it is not cleared first.
                    try
                    {
                        tempList = (List<GameVersionDigest>)serializer.ReadObject(stream);
                    }
                    catch (SerializationException)
                    {
                        return;
                    }
                    catch (XmlException)
                    {
                        return;
                    }
                    if (tempList == null)
                    {
                        return;
                    }
                    foreach (GameVersionDigest digest in tempList)
                    {
                        this.Add(digest);
                    }
                }
            }
        }
        public void writeToFile()
        {
            // FileMode.Create truncates any existing file, so every write replaces the whole saved
            // list.
            using (Stream stream = File.Open(UserDir.dir + "/gameVersionDigest.bin", FileMode.Create))
            {

                DataContractSerializer serializer = new DataContractSerializer(typeof(List<GameVersionDigest>));

                // The list is copied into a plain List so the serialized root type matches the
                // List<GameVersionDigest> contract that readFromFile deserializes.
                serializer.WriteObject(stream, new List<GameVersionDigest>(this));
            }
        }

        /// <summary>
        /// This is a linear scan that returns the first entry whose gameID matches exactly, using
        /// an ordinal, case-sensitive string ==, or null if none does.
        /// </summary>
        public GameVersionDigest find(string gameID)
        {
            GameVersionDigest digest = null;

            foreach (GameVersionDigest tempDigest in this)
            {
                if (tempDigest.gameID == gameID)
                {
                    digest = tempDigest;
                    break;
                }
            }

            return digest;
        }
    }
}
