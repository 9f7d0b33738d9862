/*
 * The logging abstraction: an entry is an immutable level and message, and a plain string is
 * another way to log.
 */
namespace Infrastructure.Domain.Logging
{
    public interface ILogger
    {
        void Log(LogEntry entry);
        void Log(string message);
    }

    /// <summary>
    /// The order matters: NlogLogger passes these ordinals to LogLevel.FromOrdinal, so Trace is 0
    /// through Fatal at 5, and reordering would shift every level.
    /// </summary>
    public enum LoggingLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public class LogEntry
    {
        public LogEntry(LoggingLevel level, string message)
        {
            Level = level;
            Message = message;
        }

        public LoggingLevel Level { get; }
        public string Message { get; }
    }
}
