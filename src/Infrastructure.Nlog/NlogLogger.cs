/*
 * Writes metrics lines through a private NLog LogFactory built in code, so it needs no NLog config
 * file and does not touch the global LogManager.
 */
using System;
using System.IO;
using Infrastructure.Domain.Logging;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Infrastructure.Nlog
{
    /// <summary>
    /// The metrics log over NLog: App_Data/logs/metrika.log, one message a line.
    /// </summary>
    public class NlogLogger : Infrastructure.Domain.Logging.ILogger
    {
        private static readonly Logger Logger;

        static NlogLogger()
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget("metrika")
            {
                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "logs", "metrika.log"),
                Layout = "${longdate};${level};${message}"
            };
            // Every level from Trace to Fatal goes to the file.
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, file);
            Logger = new LogFactory(config).GetLogger("metrika");
        }

        /// <summary>
        /// Maps by ordinal: LoggingLevel.Warn is 3, and LogLevel.FromOrdinal(3) gives NLog's Warn.
        /// </summary>
        public void Log(LogEntry entry) => Logger.Log(LogLevel.FromOrdinal((int)entry.Level), entry.Message);

        /// <summary>
        /// A bare message is logged at Info.
        /// </summary>
        public void Log(string message) => Logger.Info(message);
    }
}
