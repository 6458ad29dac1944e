namespace QUALETRO.Types
{
    /// <summary>
    /// Protocols streams are sent or received with. Several names stand for the same kind of stream, as the callers name them.
    /// </summary>
    public enum StreamingProtocol
    {
        ProtocolAuto,
        ProtocolTs,
        ProtocolRtpUdp,
        Udp,
        UDP_MP2TS,
        Tcp,
        Rtp,
        RTSP,
        WowzaRTSP,
        RTMP,
        SRT,
        Srt,
        HLS,
        Hls,
        Dash,
        Integration_Api,
    }
}
