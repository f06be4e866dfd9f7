using System;
using System.IO;

namespace AppsTool
{
    public class Logger
    {
        private static string logFileName;

        /// <summary>
        /// The VM's output and error streams write from their own threads.
        /// </summary>
        private static readonly object writeLock = new object();

        /// <summary>
        /// Runs once before the first use of Logger. It deletes the previous log so each run starts
        /// fresh, then writes a timestamp header.
        /// </summary>
        static Logger()
        {
            logFileName = string.Empty;
            try
            {
                logFileName = Path.Combine(Utils.GetExeDirectory(), "log.txt");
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

        /// <summary>
        /// Appends the message as one line. Nothing is written when the file name is unknown.
        /// </summary>
        public static void WriteLog(string message)
        {
            if (string.IsNullOrEmpty(logFileName))
            {
                return;
            }
            lock (writeLock)
            {
                File.AppendAllText(logFileName, message + Environment.NewLine);
            }
        }
    }
}
