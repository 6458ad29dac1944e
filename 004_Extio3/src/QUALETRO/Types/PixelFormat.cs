namespace QUALETRO.Types
{
    /// <summary>
    /// Pixel format of a video signal.
    /// </summary>
    public enum PixelFormat
    {
        Invalid,
        RGB8,
        YCbCr420_8,
        YCbCr422_8,
        YUV_420_v210,
        YUV_422_v210,
        YUV_422_10Bit,
        YUV_422_12Bit,
    }
}
