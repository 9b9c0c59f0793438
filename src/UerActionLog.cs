/*
 * Appends user actions as comma-separated lines to a text file in the user directory, reads the
 * whole file back as one string, and empties it. Each method logs its own failures through
 * ErrorLog and reports them by its return value instead of throwing.
 */
using System;
using System.IO;
using seldanix.Configuration;

namespace seldanix
{
    class UerActionLog
    {
        public static DirectoryInfo userActionLogFileDir = UserDir.dir;
        /// <summary>
        /// The file path is fixed when the class initializes, from the directory at that time.
        /// </summary>
        private static string userActionLogFile = userActionLogFileDir + "/userActionLogFile.txt";
        private static StreamWriter sw=null;
        public static bool WriteUserActionLog(UserAction userAction)
        {
            bool result = false;
            try
            {
                // The directory is created when missing, so the append below works on a first
                // write.
                if (!userActionLogFileDir.Exists)
                {
                    userActionLogFileDir.Create();
                }
                using (sw=new StreamWriter(userActionLogFile, true))
                {
                    // Each line holds the action type as an integer, then the action object and
                    // the creation time as their text forms, ended by CRLF.
                    sw.Write("{0},{1},{2}\r\n", Convert.ToInt32(userAction.m_actionType).ToString(), userAction.m_actionObject,userAction.m_createTime);
                    sw.Flush();
                }
                result = true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string both when the file does not exist and when reading fails.
        /// </summary>
        public static string readFromFile()
        {
            try
            {
                
                if (File.Exists(userActionLogFile))
                {
                    using (StreamReader sr = new StreamReader(userActionLogFile))
                    {
                        
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);

            }
            return "";
        }

        /// <summary>
        /// Truncates the file to zero length, creating it first if it does not exist;
        /// FileShare.Read lets other readers open it meanwhile.
        /// </summary>
        public static bool clearFile()
        {
            try
            {
                FileStream fs = new FileStream(userActionLogFile, FileMode.OpenOrCreate,
                                   FileAccess.Write, FileShare.Read);
                fs.SetLength(0);
                fs.Close();
                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
                return false;
            }

        }
    }
}
