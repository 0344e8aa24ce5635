/*
 * Appends timestamped lines tagged INFO, WARN or ERROR to application.log in the program's base
 * directory, and echoes each line to the console. One lock serialises every write, so calls from
 * several threads never interleave inside the file. Any failure while writing is caught and
 * reported on the console rather than thrown to the caller.
 */
using System;
using System.IO;
using System.Text;

namespace ExcelSync.Common
{
    public static class Logger
    {
        private static readonly object _lock = new object();
        private static string _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "application.log");

        public static void Info(string message)
        {
            Log("INFO", message);
        }

        public static void Warn(string message)
        {
            Log("WARN", message);
        }

        public static void Error(string message)
        {
            Log("ERROR", message);
        }

        public static void Error(Exception ex)
        {
            Log("ERROR", $"Exception: {ex.Message}\nStackTrace: {ex.StackTrace}");
        }

        private static void Log(string level, string message)
        {
            lock (_lock)
            {
                try
                {
                    EnsureLogFileExists();
                    // Each call becomes one line in local time with the level in brackets, unless
                    // the message holds its own line breaks, as Error(Exception) does.
                    string logEntry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}";

                    using (StreamWriter writer = new StreamWriter(_logFilePath, true, Encoding.UTF8))
                    {
                        writer.WriteLine(logEntry);
                    }

                    Console.WriteLine(logEntry); // 同时输出到控制台
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Failed to write log: {ex.Message}");
                }
            }
        }

        private static void EnsureLogFileExists()
        {
            if (!File.Exists(_logFilePath))
            {
                using (File.Create(_logFilePath))
                {
                    // 创建空文件
                }
            }
        }
    }
}
