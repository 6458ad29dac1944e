namespace KVMClient.Internal
{
    /// <summary>
    /// Default <see cref="ILoggerFactory"/>: hands out a new Logger2Stub, which writes nowhere,
    /// named after the given type.
    /// </summary>
    internal sealed class LoggerFactoryStub : ILoggerFactory
    {
        public ILogger GetLogger(System.Type declaringType)
        {
            return new Logger2Stub(declaringType?.FullName);
        }

        public ILogger GetLogger(string declaringTypeName)
        {
            return new Logger2Stub(declaringTypeName);
        }
    }
}
