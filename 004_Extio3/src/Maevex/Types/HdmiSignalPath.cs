namespace Maevex.Types
{
    /// <summary>
    /// What an encoder's HDMI output shows: its input as it comes, or what it captures.
    /// </summary>
    public enum HdmiSignalPath
    {
        PassThrough,
        Capture,
    }
}
