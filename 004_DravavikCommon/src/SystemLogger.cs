using System.IO;
using Dravavik.Common.Contracts;

namespace Dravavik.Common
{
    /// <summary>
    /// Inherits every LoggerCategory name and adds the network one. An instance writes one line a
    /// message to "{name}-yyyy-MM-dd.log" in the LOGPATH folder, made when missing (the daily file
    /// names LogArchiver zips); with no LOGPATH set nothing is written.
    /// </summary>
    public class SystemLogger : LoggerCategory, ISystemLogger
    {
        public static string NetworkLogger = nameof(NetworkLogger);

        private static readonly object FileLock = new();
        private readonly string _name;

        public SystemLogger(string name)
        {
            _name = name;
        }

        public void Info(string message) => Write("INFO", message);
        public void Debug(string message) => Write("DEBUG", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception e) => Write("ERROR", message + " " + e);

        private void Write(string level, string message)
        {
            var folder = Environment.GetEnvironmentVariable("LOGPATH");
            if (string.IsNullOrWhiteSpace(folder)) return;
            try
            {
                var path = Path.Combine(folder, $"{_name}-{DateTime.Now:yyyy-MM-dd}.log");
                lock (FileLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
