// 替身 (stand-in)：Masuit.Tools 的 Masuit.Tools.Logging.LogManager，本机 NuGet 不提供。只含本项目调用的成员。
// 每条日志带时间和级别，追加到 LogDirectory 下每天一个的文件（目录不存在时创建），并以该行触发 Event。
using System;
using System.IO;

namespace Masuit.Tools.Logging
{
    public static class LogManager
    {
        private static readonly object _lock = new object();

        public static string LogDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory + "/Logs";

        public static event Action<string> Event;

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(Exception exception)
        {
            Write("ERROR", exception.Message);
        }

        public static void Fatal(Exception exception)
        {
            Write("FATAL", exception.Message);
        }

        private static void Write(string level, string message)
        {
            DateTime now = DateTime.Now;
            string line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            lock (_lock)
            {
                Directory.CreateDirectory(LogDirectory);
                File.AppendAllText(Path.Combine(LogDirectory, $"{now:yyyy-MM-dd}.log"), line + Environment.NewLine);
            }
            Event?.Invoke(line);
        }
    }
}
