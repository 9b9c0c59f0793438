using System;
using System.IO;

namespace seldanix.Configuration
{
    /// <summary>
    /// Appends each exception to userInfo\errorLog.txt; Client.uploadErrorlog sends the file after login.
    /// </summary>
    static class ErrorLog
    {
        public static string errorLogFile = UserDir.dir + "errorLog.txt";
        private static readonly object locker = new object();

        public static void WriteErrorLog(Exception ex)
        {
            try
            {
                lock (locker)
                {
                    if (!UserDir.dir.Exists)
                    {
                        UserDir.dir.Create();
                    }
                    File.AppendAllText(errorLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n" + ex + "\r\n");
                }
            }
            catch (IOException)
            {
                // Nothing else can record a failure to write the log itself.
            }
        }
    }
}
