namespace Garvevik.Types
{
    /// <summary>
    /// Bit rate of encoded audio.
    /// </summary>
    public enum AudioBitrate
    {
        AudioBitrateAt96K,
        AudioBitrateAt128K,
        AudioBitrateAt192K,
        AudioBitrateAt256K,
    }
}
