namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Pixel format the encoder works in.
    /// </summary>
    public enum PixelFormat
    {
        Unknown,
        HKEncodeAvFastRgb32,
        HKEncodeAvFastYuv420PFull,
        HKEncodeAvFastYuv420PFull16,
        HKEncodeAvFastYuv420PLimited16,
    }
}
