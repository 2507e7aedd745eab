/*
 * Appends one timestamped line per call to a file named after the current day (yyyyMMdd.log),
 * creating the Logs folder when needed.
 */
using System;
using System.IO;

namespace ZENDARIX.Project.UtilsTwo
{
    public class LogHelper
    {
        private static readonly object Locker = new object();

        /// <summary>
        /// 在程序目录的 Logs 下按天追加一行带时间的日志
        /// </summary>
        public static void WriteLog(string message, string title)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            // The static lock keeps concurrent writers in this process from interleaving lines; it
            // does not coordinate with other processes.
            lock (Locker)
            {
                Directory.CreateDirectory(path);
                File.AppendAllText(Path.Combine(path, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + title + "] " + message + Environment.NewLine);
            }
        }
    }
}
