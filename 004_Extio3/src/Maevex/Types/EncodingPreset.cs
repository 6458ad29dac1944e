namespace Maevex.Types
{
    /// <summary>
    /// Strategy an encoder encodes with.
    /// </summary>
    public enum EncodingPreset
    {
        Quality,
        Balanced,
        LowLatency,
    }
}
