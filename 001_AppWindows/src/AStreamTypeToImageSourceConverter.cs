/*
 * Maps each AStreamType value to a pack URI string for an image file, and maps those same strings
 * back, for use in XAML bindings. Convert and ConvertBack hold mirrored tables, so a new stream
 * type needs a case in both. When used as a markup extension, it gives every XAML use the one
 * shared static instance, since the converter keeps no per-use settings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using AppCommon.ViewModels;

using static AppCommon.ViewModels.Sv2DecodingViewModel;

namespace AppWindows
{
    public class AStreamTypeToImageSourceConverter : MarkupExtension, IValueConverter
    {
        private static readonly AStreamTypeToImageSourceConverter Instance = new AStreamTypeToImageSourceConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returned unchanged for null, for a value of another type, and for any AStreamType
            // that has no case below.
            string imageSource = "defaultValue";

            if (value is AStreamType)
            {
                switch ((AStreamType)value)
                {
                    case AStreamType.AStreamTypeUsb:
                        // siteoforigin pack URIs resolve against the application's launch
                        // location, so these image files are looked up beside the application
                        // rather than in embedded resources.
                        imageSource = "pack://siteoforigin:,,,/mtx_usb.png";
                        break;

                    case AStreamType.AStreamTypeNet_Mp2Ts:
                        imageSource = "pack://siteoforigin:,,,/mtx_mp2ts.png";
                        break;

                    case AStreamType.AStreamTypeNet_Srt:
                        imageSource = "pack://siteoforigin:,,,/mtx_srt.png";
                        break;

                    case AStreamType.AStreamTypeNet_Rtsp:
                        imageSource = "pack://siteoforigin:,,,/mtx_rtsp.png";
                        break;

                    case AStreamType.AStreamTypeNet_RtpUdp:
                        imageSource = "pack://siteoforigin:,,,/mtx_rtp.png";
                        break;

                    case AStreamType.AStreamTypeMemory:
                        imageSource = "pack://siteoforigin:,,,/mtx_mem.png";
                        break;
                }
            }

            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string that matches none of the cases, or a value that is not a string, comes back
            // as AStreamTypeMemory, so unknown input does not round-trip.
            AStreamType streamType = AStreamType.AStreamTypeMemory;

            if (value is string)
            {
                switch ((string)value)
                {
                    case "pack://siteoforigin:,,,/mtx_usb.png":
                        streamType = AStreamType.AStreamTypeUsb;
                        break;

                    case "pack://siteoforigin:,,,/mtx_mp2ts.png":
                        streamType = AStreamType.AStreamTypeNet_Mp2Ts;
                        break;

                    case "pack://siteoforigin:,,,/mtx_srt.png":
                        streamType = AStreamType.AStreamTypeNet_Srt;
                        break;

                    case "pack://siteoforigin:,,,/mtx_rtsp.png":
                        streamType = AStreamType.AStreamTypeNet_Rtsp;
                        break;

                    case "pack://siteoforigin:,,,/mtx_rtp.png":
                        streamType = AStreamType.AStreamTypeNet_RtpUdp;
                        break;

                    case "pack://siteoforigin:,,,/mtx_mem.png":
                        streamType = AStreamType.AStreamTypeMemory;
                        break;
                }
            }

            return streamType;
        }

        /// <summary>
        /// Ignores the service provider and returns the static instance, so every XAML use shares
        /// one converter.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }
}
