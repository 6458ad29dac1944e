using System;
using System.Runtime.CompilerServices;
using KVMClient.Internal;

namespace KVMClient
{
    /// <summary>
    /// Hands out the loggers of the client library. The application plugs its own logging in by
    /// setting <see cref="Logger2Factory"/> (and <see cref="LoggerFactory"/>) before the first
    /// logger is requested; until then loggers write nowhere.
    /// </summary>
    public static class LoggerManager
    {
        private static ILogger2Factory logger2Factory = new Logger2FactoryStub();
        private static ILoggerFactory loggerFactory = new LoggerFactoryStub();

        /// <summary>
        /// Gets or sets the factory behind <see cref="GetLogger2"/>. Setting null restores the
        /// default factory, whose loggers write nowhere. Loggers already handed out keep the
        /// factory they came from.
        /// </summary>
        public static ILogger2Factory Logger2Factory
        {
            get => logger2Factory;
            set => logger2Factory = value ?? new Logger2FactoryStub();
        }

        /// <summary>
        /// Gets or sets the factory behind <see cref="GetLogger(Type)"/>. Setting null restores the
        /// default factory, whose loggers write nowhere.
        /// </summary>
        public static ILoggerFactory LoggerFactory
        {
            get => loggerFactory;
            set => loggerFactory = value ?? new LoggerFactoryStub();
        }

        /// <summary>
        /// Gets or sets the most verbose level that loggers write; read on every log call.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// Gets or sets the text placed between the fields of a log line.
        /// </summary>
        public static string Separator { get; set; } = "|";

        /// <summary>
        /// Gets a logger named after the calling class: the compiler passes the caller's source
        /// file path, and the factory names the logger after that file.
        /// </summary>
        /// <param name="declaringFilePath">Filled in by the compiler; pass a path only to name the logger explicitly.</param>
        public static ILogger2 GetLogger2([CallerFilePath] string declaringFilePath = "")
        {
            return Logger2Factory.GetLogger2(declaringFilePath);
        }

        /// <summary>
        /// Gets a logger named after the given type.
        /// </summary>
        public static ILogger GetLogger(Type declaringType)
        {
            return LoggerFactory.GetLogger(declaringType);
        }
    }
}
