// Stand-in for the EOS SDK's logging: not the SDK. The stand-in reports each call it serves, a
// failure at Warning and a success at Info, when that level is within the set one.
namespace Epic.OnlineServices.Logging
{
    public enum LogLevel
    {
        Off,
        Fatal,
        Error,
        Warning,
        Info,
        Verbose,
        VeryVerbose
    }

    public enum LogCategory
    {
        AllCategories
    }

    public class LogMessage
    {
        public string Category { get; set; }
        public string Message { get; set; }
        public LogLevel Level { get; set; }
    }

    public static class LoggingInterface
    {
        private static LogLevel _level;
        private static System.Action<LogMessage> _callback;

        public static Result SetLogLevel(LogCategory logCategory, LogLevel logLevel)
        {
            _level = logLevel;
            return Result.Success;
        }

        public static Result SetCallback(System.Action<LogMessage> callback)
        {
            _callback = callback;
            return Result.Success;
        }

        internal static void Report(string category, string call, Result result)
        {
            var level = result == Result.Success ? LogLevel.Info : LogLevel.Warning;
            if (level <= _level)
            {
                _callback?.Invoke(new LogMessage { Category = category, Message = $"{call}: {result}", Level = level });
            }
        }

        internal static void Reset()
        {
            _level = LogLevel.Off;
            _callback = null;
        }
    }
}
