namespace KVMClient
{
    /// <summary>
    /// Creates <see cref="ILogger"/> instances for <see cref="LoggerManager.GetLogger(System.Type)"/>.
    /// </summary>
    public interface ILoggerFactory
    {
        ILogger GetLogger(System.Type declaringType);

        ILogger GetLogger(string declaringTypeName);
    }
}
