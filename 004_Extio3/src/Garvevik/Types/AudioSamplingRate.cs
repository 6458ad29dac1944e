namespace Garvevik.Types
{
    /// <summary>
    /// Sampling rate of encoded audio.
    /// </summary>
    public enum AudioSamplingRate
    {
        AudioSamplingRateAt32000Hz,
        AudioSamplingRateAt44100Hz,
        AudioSamplingRateAt48000Hz,
    }
}
