namespace QUALETRO.Types
{
    /// <summary>
    /// Rules on the pixel formats of captures and processors.
    /// </summary>
    public static class PixelFormatExtensions
    {
        /// <summary>
        /// True when a capture in <paramref name="captureFormat"/> feeds a processor whose output is
        /// in <paramref name="processorFormat"/> through a conversion: the two formats differ. An
        /// invalid (unknown) format is never reported.
        /// </summary>
        public static bool IsPixelFormatSubOptimal(this PixelFormat processorFormat, PixelFormat captureFormat)
        {
            return processorFormat != PixelFormat.Invalid
                   && captureFormat != PixelFormat.Invalid
                   && processorFormat != captureFormat;
        }
    }
}
