using KVMClient;

namespace QUALETRO.Net45
{
    /// <summary>
    /// Each call builds a new LoggerNet, so two loggers for the same type share nothing but the
    /// static NLog logger.
    /// </summary>
    internal class LoggerFactoryNet : KVMClient.ILoggerFactory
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
    }
}
