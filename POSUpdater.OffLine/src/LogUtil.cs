/*
 * Appends timestamped, tagged lines to log.txt in the program's folder. Info and Warn differ only
 * in the level tag they pass to Write, and a shared lock stops threads of this process from
 * writing at the same moment.
 */
using System;
using System.IO;

namespace DALLALIN.RMS.Infrastructure
{
    /// <summary>
    /// 日志工具类，每条日志追加到程序目录下的 log.txt
    /// </summary>
    public static class LogUtil
    {
        /// <summary>
        /// 日志所属系统
        /// </summary>
        public enum LogSystemType
        {
            /// <summary>
            /// Pos is the only member and has the value 0, so SystemType holds Pos until something
            /// sets it.
            /// </summary>
            Pos
        }

        private static readonly object _lock = new object();

        /// <summary>
        /// 写日志的系统类型，作为每行的标记
        /// </summary>
        public static LogSystemType SystemType { get; set; }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        private static void Write(string level, string message)
        {
            // A line looks like "<time> [Pos] [WARN] text", with the time given to the second. A
            // line break is appended so that each call adds exactly one line.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] [{2}] {3}{4}", DateTime.Now, SystemType, level, message, Environment.NewLine);
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), line);
            }
        }
    }
}
