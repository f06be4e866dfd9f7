using System;
using System.IO;

namespace AppsTool
{
    public class Logger
    {
        private static string logFileName;

        /// <summary>
        /// Runs once before the first use of Logger. It deletes the previous log so each run starts
        /// fresh, then writes a timestamp header.
        /// </summary>
        static Logger()
        {
            logFileName = string.Empty;
            try
            {
                string directory = Utils.GetExeDirectory();
                string logName = "log";
                logFileName = Path.Combine(directory, logName + ".txt");
                if (File.Exists(logFileName))
                {
                    File.Delete(logFileName);
                }

                WriteLog("=======" + DateTime.Now.ToString() + "=======");
            }
            catch (Exception e)
            {
                WriteLog("Failed to get file name: " + e.Message);
            }
        }

        /// <summary>
        /// Returns an empty string if finding the exe directory failed.
        /// </summary>
        public static string GetLoggerFileName()
        {
            return logFileName;
        }

        public static void WriteLog(string message)
        {
        }
    }
}
