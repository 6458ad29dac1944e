namespace Maevex.Types
{
    /// <summary>
    /// Protocol a decoder receives its stream with.
    /// </summary>
    public enum StreamingProtocol
    {
        Udp,
        Rtp,
        Rtsp,
    }
}
