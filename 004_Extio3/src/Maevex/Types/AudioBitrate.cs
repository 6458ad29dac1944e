namespace Maevex.Types
{
    /// <summary>
    /// Bits per audio sample.
    /// </summary>
    public enum AudioBitrate
    {
        Bitrate_16_Bits,
        Bitrate_12_Bits,
        Bitrate_20_Bits,
        Bitrate_24_Bits,
    }
}
