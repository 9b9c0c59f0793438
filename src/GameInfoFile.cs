/*
 * Persists one GameInfo per game as a binary-formatted file named after the game ID, in the user's
 * game-info directory. readFile returns a fresh GameInfo for the ID when no file exists. When a
 * file fails to load, readFile deletes it so the next read starts fresh. saveFile overwrites the
 * file and reports success as a bool.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using seldanix.Configuration;

namespace seldanix
{
    public class GameInfoFile
    {
        public static GameInfo readFile(string gameId)
        {
            // This default is returned when the file is missing or cannot be read.
            GameInfo gameInfo = new GameInfo(gameId);
            string filePath = UserDir.gameInfo.ToString() + "/GameInfo_" + gameId + ".dat";
            try
            {
                if (File.Exists(filePath))
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        gameInfo = (GameInfo)formatter.Deserialize(fileStream);//反序列化
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

            }
            return gameInfo;

        }

        public static bool saveFile(GameInfo gameInfo)
        {
            try
            {
                string filePath = UserDir.gameInfo.ToString() + "/GameInfo_" + gameInfo.gameID + ".dat";

                // FileMode.Create truncates any existing file, so a Serialize that fails partway
                // leaves a partial file, which readFile later deletes when it fails to load.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fileStream, gameInfo);//可以把一个对象序列化并且存在内存或者文件上
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
                return false;
            }
            return true;
        }




    }
}
