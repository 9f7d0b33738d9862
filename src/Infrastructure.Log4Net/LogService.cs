/*
 * Writes the API's log through its own log4net repository, set up once in the static constructor.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Infrastructure.Log4Net
{
    public interface ILogService
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    /// <summary>
    /// The API's log over log4net: App_Data/logs/api.log.
    /// </summary>
    public class LogService : ILogService
    {
        /// <summary>
        /// Set once when the type is first used and shared by all instances.
        /// </summary>
        private static readonly ILog Log;

        static LogService()
        {
            var repository = LogManager.CreateRepository("api");
            // MinimalLock opens and closes the file on each write, so the file stays unlocked
            // between writes.
            var appender = new FileAppender
            {
                File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "logs", "api.log"),
                AppendToFile = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = new PatternLayout("%date %-5level %message%newline")
            };
            // The appender only takes its properties into effect after ActivateOptions, so this
            // must come after they are set and before Configure.
            appender.ActivateOptions();
            BasicConfigurator.Configure(repository, appender);
            // The logger must come from the same "api" repository; the default repository has no
            // appender configured here.
            Log = LogManager.GetLogger("api", "api");
        }

        public void Info(string message) => Log.Info(message);

        public void Warn(string message) => Log.Warn(message);

        public void Error(string message) => Log.Error(message);
    }
}
