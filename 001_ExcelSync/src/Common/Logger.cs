/*
 * Writes leveled log lines to application.log next to the executable and echoes each line to the
 * console. Every public method goes through Log, which holds one lock so that lines from several
 * threads do not interleave. Log opens the file in append mode for each line and closes it again.
 * A write failure is only reported on the console and is never thrown to the caller.
 */
using System;
using System.IO;
using System.Text;

namespace ExcelSync.Common
{
    public static class Logger
    {
        private static readonly object _lock = new object();
        private static string _logFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "application.log");

        // 信息日志
        public static void Info(string message)
        {
            Log("INFO", message);
        }

        // 警告日志
        public static void Warn(string message)
        {
            Log("WARN", message);
        }

        // 错误日志
        public static void Error(string message)
        {
            Log("ERROR", message);
        }

        public static void Error(Exception ex)
        {
            Log("ERROR", "Exception: " + ex.Message + "\nStackTrace: " + ex.StackTrace);
        }

        // 核心日志记录方法
        private static void Log(string level, string message)
        {
            lock (_lock)
            {
                try
                {
                    // 确保日志文件存在
                    EnsureLogFileExists();

                    // Produces a line such as "yyyy-MM-dd HH:mm:ss [WARN] disk low"; messages that
                    // contain line breaks, such as Error(Exception) output, take up several lines
                    // in the file.
                    string logMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}";
                    using (StreamWriter sw = new StreamWriter(_logFilePath, true, Encoding.UTF8))
                    {
                        sw.WriteLine(logMessage);
                    }
                    Console.WriteLine(logMessage);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed to write log: " + ex.Message);
                }
            }
        }


        private static void EnsureLogFileExists()
        {
            // 如果文件不存在，创建一个新文件
            if (!File.Exists(_logFilePath))
            {
                using (File.Create(_logFilePath)) { }
            }
        }
    }
}
