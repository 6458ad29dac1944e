using KVMClient;

namespace QUALETRO.Net45
{
    /// <summary>
    /// Each call builds a new LoggerNet, so two loggers for the same type share nothing but the
    /// static NLog logger.
    /// </summary>
    internal class LoggerFactoryNet : KVMClient.ILoggerFactory, KVMClient.ILogger2Factory
    {
        public KVMClient.ILogger GetLogger(System.Type declaringType)
        {
            // A null declaringType throws NullReferenceException here.
            var logger = new LoggerNet(declaringType.FullName);
            return logger;
        }

        public KVMClient.ILogger GetLogger(string declaringTypeName)
        {
            var logger = new LoggerNet(declaringTypeName);
            return logger;
        }

        /// <summary>
        /// The logger is named after the source file without its extension, e.g. "UnitsMonitor"
        /// for ".../UnitsMonitor.cs".
        /// </summary>
        public KVMClient.ILogger2 GetLogger2(string declaringFilePath)
        {
            var logger = new LoggerNet(System.IO.Path.GetFileNameWithoutExtension(declaringFilePath ?? string.Empty));
            return logger;
        }
    }
}
