namespace Maevex.Types
{
    /// <summary>
    /// Audio sampling rate.
    /// </summary>
    public enum AudioSamplingRate
    {
        SR_48KHZ,
        SR_44_1KHZ,
        SR_32KHZ,
    }
}
