/*
 * Stores the whole list of LancherInfo entries in one binary-formatted file in the game-shell
 * directory. readFile returns an empty list when the file is absent. When the file fails to
 * deserialize, readFile deletes it and logs the error. saveFile replaces the file with the given
 * list and returns false on any error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using seldanix.Configuration;

namespace seldanix
{
    public class LancherInfoFile
    {
        public static DirectoryInfo fileDir = UserDir.gameShellDir;
        /// <summary>
        /// The path is computed once, when the class initializes, from fileDir's value at that
        /// time; reassigning fileDir later does not change it.
        /// </summary>
        private static string fileName = fileDir + "/LancherInfoList.dat";
        /// <summary>
        /// 从文件中读取信息
        /// </summary>
        /// <returns></returns>
        public static List<LancherInfo> readFile()
        {
            List<LancherInfo> lancher = new List<LancherInfo>();
            try
            {
                if (File.Exists(fileName))
                {
                    using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        lancher = (List<LancherInfo>)formatter.Deserialize(fileStream);//反序列化
                    }
                }
            }
            catch (Exception e)
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                ErrorLog.WriteErrorLog(e);
            }
            return lancher;

        }

        /// <summary>
        /// 把相应信息保存到文件中
        /// </summary>
        /// <param name="lancher"></param>
        /// <returns></returns>
        public static bool saveFile(List<LancherInfo> lancher)
        {
            try
            {
                // Create truncates any existing file, so each save replaces the previous list
                // rather than adding to it.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fileStream, lancher);//可以把一个对象序列化并且存在内存或者文件上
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
