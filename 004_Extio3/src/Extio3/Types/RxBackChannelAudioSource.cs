namespace Extio3.Types
{
    /// <summary>
    /// Input of a receiver whose audio is sent back to the transmitters. Zero is None. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum RxBackChannelAudioSource
    {
        None = 0,
        NO_BACK_CHANNEL_SOURCE = 1,
        AutoDetect = 2,
        LineIn = 3,
        Microphone = 4,
    }
}
