namespace QUALETRO.Types
{
    /// <summary>
    /// Kind of signal an audio port carries.
    /// </summary>
    public enum AudioSignalType
    {
        Digital,
        Analog,
    }
}
