namespace Garvevik.Types
{
    /// <summary>
    /// Audio input an encoder takes its sound from.
    /// </summary>
    public enum AudioInPort
    {
        AudioInputHdmi,
        AudioInputStereo,
        AudioInputNone,
    }
}
