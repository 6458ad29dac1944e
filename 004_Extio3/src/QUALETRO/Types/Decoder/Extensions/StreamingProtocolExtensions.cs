using System;

namespace QUALETRO.Types.Decoder.Extensions
{
    /// <summary>
    /// Helpers on <see cref="StreamingProtocol"/>.
    /// </summary>
    public static class StreamingProtocolExtensions
    {
        /// <summary>
        /// The URI scheme of the addresses of streams of the protocol. Transport streams, and
        /// streams whose protocol the unit detects itself, are received on UDP.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The protocol has no stream address.</exception>
        public static string ToScheme(this StreamingProtocol protocol)
        {
            switch (protocol)
            {
                case StreamingProtocol.ProtocolAuto:
                case StreamingProtocol.ProtocolTs:
                case StreamingProtocol.UDP_MP2TS:
                    return "udp";
                case StreamingProtocol.ProtocolRtpUdp:
                case StreamingProtocol.Rtp:
                    return "rtp";
                case StreamingProtocol.Tcp:
                    return "tcp";
                case StreamingProtocol.RTSP:
                case StreamingProtocol.WowzaRTSP:
                    return "rtsp";
                case StreamingProtocol.RTMP:
                    return "rtmp";
                case StreamingProtocol.SRT:
                    return "srt";
                case StreamingProtocol.HLS:
                case StreamingProtocol.Dash:
                    return "http";
                default:
                    throw new ArgumentOutOfRangeException(nameof(protocol), protocol, "The protocol has no stream address.");
            }
        }
    }
}
