namespace QUALETRO.Types
{
    /// <summary>
    /// Sampling format expected on an audio input.
    /// </summary>
    public enum AudioSamplingFormat
    {
        HDMI_48000,
        HDMI_44000,
    }
}
