using System.Runtime.CompilerServices;

namespace AppAndDevice
{
    /// <summary>
    /// Gives the source file of the caller, for naming log lines (see <see cref="LoggerExt"/>).
    /// </summary>
    public static class SourceFileLocationHelper
    {
        /// <summary>
        /// Gets the path of the calling source file, as the compiler records it.
        /// </summary>
        public static string GetSourceFilePath([CallerFilePath] string sourceFilePath = "")
        {
            return sourceFilePath;
        }
    }
}
