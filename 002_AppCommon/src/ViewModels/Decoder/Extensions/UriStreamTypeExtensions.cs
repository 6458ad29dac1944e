namespace AppCommon.ViewModels.Extensions
{
    using System;

    /// <summary>
    /// Tells from a stream address where a decoder reads the stream from.
    /// </summary>
    public static class UriStreamTypeExtensions
    {
        /// <summary>
        /// Network streams are told by their scheme (srt, rtsp, rtp, udp); files are on a USB drive
        /// of the unit when the scheme is usb, and in its internal memory otherwise.
        /// </summary>
        public static Sv2DecodingViewModel.AStreamType ToSv2DecStreamType(this Uri uri)
        {
            switch (uri?.Scheme?.ToLowerInvariant())
            {
                case "srt":
                    return Sv2DecodingViewModel.AStreamType.AStreamTypeNet_Srt;
                case "rtsp":
                case "rtsps":
                    return Sv2DecodingViewModel.AStreamType.AStreamTypeNet_Rtsp;
                case "rtp":
                    return Sv2DecodingViewModel.AStreamType.AStreamTypeNet_RtpUdp;
                case "udp":
                case "ts":
                case "mp2ts":
                    return Sv2DecodingViewModel.AStreamType.AStreamTypeNet_Mp2Ts;
                case "usb":
                    return Sv2DecodingViewModel.AStreamType.AStreamTypeUsb;
                default:
                    return Sv2DecodingViewModel.AStreamType.AStreamTypeMemory;
            }
        }
    }
}
