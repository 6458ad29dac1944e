namespace KVMClient
{
    /// <summary>
    /// Creates <see cref="ILogger2"/> instances for <see cref="LoggerManager.GetLogger2"/>.
    /// </summary>
    public interface ILogger2Factory
    {
        /// <summary>
        /// Gets a logger for the class declared in the given source file; the logger is named
        /// after the file name without its extension.
        /// </summary>
        /// <param name="declaringFilePath">Path of the source file of the class that logs.</param>
        ILogger2 GetLogger2(string declaringFilePath);
    }
}
