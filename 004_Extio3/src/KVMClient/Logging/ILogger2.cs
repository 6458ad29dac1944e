using System.Runtime.CompilerServices;

namespace KVMClient
{
    /// <summary>
    /// Logger handed out by <see cref="LoggerManager.GetLogger2"/>. Besides the
    /// <see cref="ILogger"/> calls it gives the pieces callers use to build structured lines:
    /// "{GetCallSite()}{Separator}[Area]{Separator}text".
    /// </summary>
    public interface ILogger2 : ILogger
    {
        /// <summary>
        /// Gets the text placed between the fields of a log line.
        /// </summary>
        string Separator { get; }

        /// <summary>
        /// Gets the name of the calling member, or the name passed in.
        /// </summary>
        string GetCallSite([CallerMemberName] string callSite = "");
    }
}
