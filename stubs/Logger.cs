// Stand-in for Evritra's logging service: appends lines to <temp>/<LogIdentifier>.log and,
// past FileSizeRollOverKb, moves that file to <LogIdentifier>.old.log and starts a new one.
using System;
using System.IO;

namespace Evritra.Modern.Utilities.Services.Logging
{
    public static class Logger
    {
        public enum LogSeverity
        {
            Debug,
            Warning,
            Error
        }

        public class Configuration
        {
            public bool IsEnabled { get; set; }

            public string LogIdentifier { get; set; }

            public int FileSizeRollOverKb { get; set; }
        }

        private static readonly object _lock = new object();
        private static Configuration _configuration = new Configuration();

        public static void Setup(Configuration configuration)
        {
            _configuration = configuration;
        }

        public static void Log(LogSeverity severity, string message, params object[] args)
        {
            if (!_configuration.IsEnabled)
            {
                return;
            }
            string text = args.Length == 0 ? message : string.Format(message, args);
            string path = Path.Combine(Path.GetTempPath(), _configuration.LogIdentifier + ".log");
            lock (_lock)
            {
                var file = new FileInfo(path);
                if (file.Exists && file.Length > _configuration.FileSizeRollOverKb * 1024L)
                {
                    string old = Path.ChangeExtension(path, ".old.log");
                    File.Delete(old);
                    file.MoveTo(old);
                }
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, severity, text, Environment.NewLine));
            }
        }
    }
}
