namespace Maevex.Types
{
    /// <summary>
    /// Audio input an encoder takes its sound from.
    /// </summary>
    public enum AudioInPort
    {
        None,
        Hdmi,
        Analog,
    }
}
