namespace QUALETRO.Types
{
    /// <summary>
    /// Protocols streams are sent or received with.
    /// </summary>
    public enum StreamingProtocol
    {
        ProtocolAuto,
        ProtocolTs,
        ProtocolRtpUdp,
        UDP_MP2TS,
        Tcp,
        Rtp,
        RTSP,
        WowzaRTSP,
        RTMP,
        SRT,
        HLS,
        Dash,
        Integration_Api,
    }
}
