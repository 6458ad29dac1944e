namespace KVMClient
{
    /// <summary>
    /// How much the client library logs. More verbose levels have larger values, so a message is
    /// written when <see cref="LoggerManager.LogLevel"/> is at least the message's level.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>Nothing is logged.</summary>
        Off = 0,

        /// <summary>Only fatal errors.</summary>
        Fatal,

        /// <summary>Errors and above.</summary>
        Error,

        /// <summary>Warnings and above.</summary>
        Warn,

        /// <summary>Information and above.</summary>
        Info,

        /// <summary>Debug output and above.</summary>
        Debug,

        /// <summary>Everything.</summary>
        Trace
    }

    /// <summary>
    /// The level each kind of log call needs, for comparison with <see cref="LoggerManager.LogLevel"/>.
    /// </summary>
    public static class LogLevels
    {
        public const LogLevel FatalLevel = LogLevel.Fatal;
        public const LogLevel ErrorLevel = LogLevel.Error;
        public const LogLevel WarnLevel = LogLevel.Warn;
        public const LogLevel InfoLevel = LogLevel.Info;
        public const LogLevel DebugLevel = LogLevel.Debug;
        public const LogLevel TraceLevel = LogLevel.Trace;
    }
}
