namespace Maevex.Types
{
    /// <summary>
    /// Where the encoded frame size comes from: the captured input, or a size of its own.
    /// </summary>
    public enum FrameSizeOrigin
    {
        Capture,
        Custom,
    }
}
