using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace AppAndDevice
{
    /// <summary>
    /// Wraps an NLog logger. When the source file of the logging class is given, every line
    /// (except <see cref="DebugRaw"/>) starts with that file's name, so lines can be traced back
    /// to the class that wrote them.
    /// </summary>
    public class LoggerExt
    {
        private readonly NLog.Logger logger;
        private readonly string prefix;

        /// <summary>
        /// Logs through <paramref name="logger"/> without a file name prefix.
        /// </summary>
        public LoggerExt(NLog.Logger logger)
            : this(logger, null)
        {
        }

        /// <summary>
        /// Logs through <paramref name="logger"/>; lines start with the file name of
        /// <paramref name="sourceFilePath"/> (null or empty for no prefix).
        /// </summary>
        public LoggerExt(NLog.Logger logger, string sourceFilePath)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            prefix = string.IsNullOrWhiteSpace(sourceFilePath) ? null : GetFileName(sourceFilePath) + "|";
        }

        /// <summary>
        /// Gets the path of the calling source file, as the compiler records it.
        /// </summary>
        public static string GetSourceFilePath([CallerFilePath] string sourceFilePath = "")
        {
            return sourceFilePath;
        }

        public void Trace(string message)
        {
            logger.Trace(Format(message));
        }

        public void Debug(string message)
        {
            logger.Debug(Format(message));
        }

        /// <summary>
        /// Writes the message at Debug level exactly as given, without the file name prefix.
        /// </summary>
        public void DebugRaw(string message)
        {
            logger.Debug(message);
        }

        public void Info(string message)
        {
            logger.Info(Format(message));
        }

        public void Warn(string message)
        {
            logger.Warn(Format(message));
        }

        public void Warn(string message, Exception exception)
        {
            logger.Warn(exception, Format(message));
        }

        public void Warn(Exception exception)
        {
            logger.Warn(exception, Format(exception?.Message));
        }

        public void Warn(Exception exception, string message)
        {
            logger.Warn(exception, Format(message));
        }

        public void Error(string message)
        {
            logger.Error(Format(message));
        }

        public void Error(object message)
        {
            if (message is Exception exception)
            {
                Error(exception);
                return;
            }

            logger.Error(Format(message?.ToString()));
        }

        public void Error(Exception exception)
        {
            logger.Error(exception, Format(exception?.Message));
        }

        public void Error(Exception exception, string message)
        {
            logger.Error(exception, Format(message));
        }

        /// <summary>
        /// Logs an error together with the source line that reported it.
        /// </summary>
        public void Error(Exception exception, string message, int lineNumber)
        {
            logger.Error(exception, Format("(line " + lineNumber + ") " + message));
        }

        public void Fatal(string message)
        {
            logger.Fatal(Format(message));
        }

        public void Fatal(Exception exception, string message)
        {
            logger.Fatal(exception, Format(message));
        }

        private string Format(string message)
        {
            return prefix == null ? message : prefix + message;
        }

        /// <summary>
        /// The file name without extension; both Windows and Unix separators are accepted, since
        /// the recorded path comes from the machine that compiled the caller.
        /// </summary>
        private static string GetFileName(string path)
        {
            var name = path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            return Path.GetFileNameWithoutExtension(name);
        }
    }
}
