/*
 * Supplies WPF binding converters that turn device enumerations and status values into localized
 * display text, brushes, stretch modes, font heights or booleans, and most of them also convert
 * back. The fixed-text converters load their strings once into static fields and map enumeration
 * values to them with a switch. Anything unmatched falls back to a default member, and the reverse
 * direction compares text against the same static strings. The MarkupExtension-based converters
 * can be written inline in XAML. Their ProvideValue hands back a shared static instance or, for
 * the type-test converter, one cached instance per combination of settings. Conversion calls
 * change no state on the converters.
 */
namespace AppWindows
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;
    using AppCommon.Util;
    using AppCommon.ViewModels.Decoder;
    using AppCommon.ViewModels;
    using QUALETRO;
    using KVMClient;
    using System.Reflection;
    using QUALETRO.Types;
    using QUALETRO.Types.Decoder;
    using QUALETRO.Types.Decoder.SettingsDetails.Types;

    /// <summary>
    /// Converts one of the Garvevik.Types.CaptureFpsDivider enumeration values into a friendly string.
    /// </summary>
    [ValueConversion(typeof(Garvevik.Types.CaptureFpsDivider), typeof(string))]
    internal class FrameRateDivisorToTextConverter : IValueConverter
    {
        /// <summary>
        /// Each display text is loaded once, when the class is first used. The same string
        /// instances are returned by Convert and compared in ConvertBack, so both directions stay
        /// in step as long as the resource keys are unchanged.
        /// </summary>
        private static readonly String DivBy1Text = AppCommon.StringProvider.LoadString("CaptureFpsDivider_By1");
        private static readonly String DivBy2Text = AppCommon.StringProvider.LoadString("CaptureFpsDivider_By2");
        private static readonly String DivBy3Text = AppCommon.StringProvider.LoadString("CaptureFpsDivider_By3");
        private static readonly String DivBy5Text = AppCommon.StringProvider.LoadString("CaptureFpsDivider_By5");
        private static readonly String DivBy6Text = AppCommon.StringProvider.LoadString("CaptureFpsDivider_By6");
        private static readonly String DivBy10Text = AppCommon.StringProvider.LoadString("CaptureFpsDivider_By10");
        private static readonly String DivBy15Text = AppCommon.StringProvider.LoadString("CaptureFpsDivider_By15");
        private static readonly String DivBy30Text = AppCommon.StringProvider.LoadString("CaptureFpsDivider_By30");

        /// <summary>
        /// Convert from the enumeration to the string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value passes through as null instead of reaching the cast below,
            // which would throw when unboxing null to an enumeration.
            if (value == null) { return null; }

            // Unboxing requires the value to be exactly this enumeration type, so a boxed int or
            // another enum throws InvalidCastException here rather than falling through.
            switch((Garvevik.Types.CaptureFpsDivider)value)
            {
                case Garvevik.Types.CaptureFpsDivider.Divide_1: return DivBy1Text;
                case Garvevik.Types.CaptureFpsDivider.Divide_2: return DivBy2Text;
                case Garvevik.Types.CaptureFpsDivider.Divide_3: return DivBy3Text;
                case Garvevik.Types.CaptureFpsDivider.Divide_5: return DivBy5Text;
                case Garvevik.Types.CaptureFpsDivider.Divide_6: return DivBy6Text;
                case Garvevik.Types.CaptureFpsDivider.Divide_10: return DivBy10Text;
                case Garvevik.Types.CaptureFpsDivider.Divide_15: return DivBy15Text;
                case Garvevik.Types.CaptureFpsDivider.Divide_30: return DivBy30Text;
            }

            // Values outside the listed members, for example a number cast into the enumeration,
            // are shown as the divide-by-one text.
            return DivBy1Text;
        }

        /// <summary>
        /// Convert from the string to the enumeration.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            // A non-string value becomes null here and matches none of the texts below, so it ends
            // up as Divide_1.
            String text = value as String;

            // Divide_1 has no explicit test because it is the fallback; text that matches none of
            // these, such as an empty string, also maps to Divide_1.
            if (text == DivBy2Text) { return Garvevik.Types.CaptureFpsDivider.Divide_2; }
            if (text == DivBy3Text) { return Garvevik.Types.CaptureFpsDivider.Divide_3; }
            if (text == DivBy5Text) { return Garvevik.Types.CaptureFpsDivider.Divide_5; }
            if (text == DivBy6Text) { return Garvevik.Types.CaptureFpsDivider.Divide_6; }
            if (text == DivBy10Text) { return Garvevik.Types.CaptureFpsDivider.Divide_10; }
            if (text == DivBy15Text) { return Garvevik.Types.CaptureFpsDivider.Divide_15; }
            if (text == DivBy30Text) { return Garvevik.Types.CaptureFpsDivider.Divide_30; }

            return Garvevik.Types.CaptureFpsDivider.Divide_1;
        }
    }

    /// <summary>
    /// Converts one of the Garvevik.Types.NetworkStatus into friendly string.
    /// </summary>
    [ValueConversion(typeof(Garvevik.Types.NetworkStatus), typeof(string))]
    internal class NetworkPortStatusToTextConverter : IValueConverter
    {
        private static readonly String ConnectedText = AppCommon.StringProvider.LoadString("NetworkPortStatus_Connected");
        private static readonly String DisconnectedText = AppCommon.StringProvider.LoadString("NetworkPortStatus_Disconnected");
        private static readonly String FullDuplexText = AppCommon.StringProvider.LoadString("NetworkDuplex_Full");
        private static readonly String HalfDuplexText = AppCommon.StringProvider.LoadString("NetworkDuplex_Half");
        private static readonly String MbpsText = AppCommon.StringProvider.LoadString("MegabitsPerSecond");
        private static readonly String GbpsText = AppCommon.StringProvider.LoadString("GigabitsPerSecond");

        /// <summary>
        /// Convert from the enumeration to a string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            // When the link is down only the disconnected text is produced, and speed and duplex
            // are ignored.
            Garvevik.Types.NetworkStatus status = (Garvevik.Types.NetworkStatus)value;

            StringBuilder sb = new StringBuilder();

            if(!status.LinkStatus)
            {
                sb.Append(DisconnectedText);
            }
            else
            {
                sb.Append(ConnectedText);

                // Speeds of 1000 and above are shown in gigabits, so 1000 becomes 1 and 2500
                // becomes 2.5 with the gigabit unit text, while 100 stays 100 with the megabit
                // unit text. The number is formatted with the thread's current culture, not the
                // culture argument.
                if(status.Speed > 999)
                {
                    // The trailing slash joins the speed to the duplex text appended next. The
                    // result is the connected text, a comma, the speed, the unit, a slash and then
                    // the duplex text.
                    sb.AppendFormat(", {0} {1}/", (status.Speed / 1000.0).ToString(), GbpsText);
                }
                else
                {
                    sb.AppendFormat(", {0} {1}/", status.Speed.ToString(), MbpsText);
                }

                // Any duplex value other than Full, including values outside the enumeration, is
                // shown as half duplex.
                if(status.Duplex == Garvevik.Types.NetworkDuplex.Full)
                {
                    sb.Append(FullDuplexText);
                }
                else 
                {
                    sb.Append(HalfDuplexText);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Convert from the string to the enumeration.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The status text is display only, and converting back always yields null.
            return null;
        }
    }

    /// <summary>
    /// Converts one of the Garvevik.Types.NetworkLinkConfiguration into friendly string.
    /// </summary>
    [ValueConversion(typeof(Garvevik.Types.NetworkLinkConfiguration), typeof(string))]
    internal class NetworkSettingsToTextConverter : IValueConverter
    {
        private static readonly String AutoText = AppCommon.StringProvider.LoadString("NetworkSettings_Automatic");
        private static readonly String FullText = AppCommon.StringProvider.LoadString("NetworkSettings_At100MbpsFullDuplex");
        private static readonly String HalfText = AppCommon.StringProvider.LoadString("NetworkSettings_At100MbpsHalfDuplex");

        /// <summary>
        /// Convert from the enumeration to a string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            switch((Garvevik.Types.NetworkLinkConfiguration)value)
            {
                case Garvevik.Types.NetworkLinkConfiguration.Automatic: return AutoText;
                case Garvevik.Types.NetworkLinkConfiguration.At100MbpsFullDuplex: return FullText;
                case Garvevik.Types.NetworkLinkConfiguration.At100MbpsHalfDuplex: return HalfText;
            }

            // Unlisted values display as the automatic text, the same member that unmatched text
            // converts back to.
            return AutoText;
        }

        /// <summary>
        /// Convert from the string to the enumeration.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            String text = value as String;

            // Only the two fixed-speed texts are tested; anything else, including a non-string
            // value, maps to Automatic.
            if (text == HalfText) { return Garvevik.Types.NetworkLinkConfiguration.At100MbpsHalfDuplex; }
            if (text == FullText) { return Garvevik.Types.NetworkLinkConfiguration.At100MbpsFullDuplex; }

            return Garvevik.Types.NetworkLinkConfiguration.Automatic;
        }
    }


    /// <summary>
    /// Maps the serial port enable mode to one of four localized texts. Unknown enumeration values
    /// display as the disabled text, while text that matches none of the first three tests in
    /// ConvertBack converts to Local.
    /// </summary>
    [ValueConversion(typeof(RS232EnableMode), typeof(string))]
    internal class RS232EnableModeToTextConverter : IValueConverter
    {
        private static readonly String DisabledText = AppCommon.StringProvider.LoadString("Rs232Disabled");
        private static readonly String Rs232ConduitModeText = AppCommon.StringProvider.LoadString("Rs232ConduitMode");
        private static readonly String Rs232TcpModeText = AppCommon.StringProvider.LoadString("Rs232TcpMode");
        private static readonly String Rs232LocalModeText = AppCommon.StringProvider.LoadString("Rs232LocalMode");
        
        /// <summary>
        /// Convert from the enumeration to a string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            // The value must be a boxed RS232EnableMode; any other type throws on this cast.
            switch((RS232EnableMode)value)
            {
                case RS232EnableMode.Disabled: return DisabledText;
                case RS232EnableMode.Conduit : return Rs232ConduitModeText;
                case RS232EnableMode.Tcp_Server     : return Rs232TcpModeText;
                case RS232EnableMode.Local : return Rs232LocalModeText;
            }

            return DisabledText;
        }

        /// <summary>
        /// Convert from the string to the enumeration.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            String text = value as String;

            if (text == DisabledText) { return RS232EnableMode.Disabled; }
            if (text == Rs232ConduitModeText) { return RS232EnableMode.Conduit; }
            if (text == Rs232TcpModeText) { return RS232EnableMode.Tcp_Server; }

            // Local is the fallback, so the local-mode text, any unknown text and a non-string
            // value all convert to Local.
            return RS232EnableMode.Local;
        }
    }

    /// <summary>
    /// Converts one of the Garvevik.Types.DisplayScaling enumeration values into a friendly string.
    /// </summary>
    [ValueConversion(typeof(Garvevik.Types.DisplayScaling), typeof(string))]
    internal class ScalingToTextConverter : IValueConverter
    {
        private static readonly String CenterText = AppCommon.StringProvider.LoadString("DisplayScaling_Center");
        private static readonly String FillText = AppCommon.StringProvider.LoadString("DisplayScaling_Fill");
        private static readonly String StretchText = AppCommon.StringProvider.LoadString("DisplayScaling_Stretch");

        /// <summary>
        /// Convert from the enumeration to the string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            switch((Garvevik.Types.DisplayScaling)value)
            {
                case Garvevik.Types.DisplayScaling.Center: return CenterText;
                case Garvevik.Types.DisplayScaling.Fill: return FillText;
                case Garvevik.Types.DisplayScaling.Stretch: return StretchText;
            }

            // Unlisted values display as the centered text, the same member that unmatched text
            // converts back to.
            return CenterText;
        }

        /// <summary>
        /// Convert from the string to the enumeration.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            String text = value as String;

            if (text == FillText) { return Garvevik.Types.DisplayScaling.Fill; }
            if (text == StretchText) { return Garvevik.Types.DisplayScaling.Stretch; }
            
            // Center has no explicit test because it is the fallback for any text other than the
            // fill and stretch texts.
            return Garvevik.Types.DisplayScaling.Center;
        }
    }

    /// <summary>
    /// Converts a <see cref="Garvevik.Types.DecoderState"/> to a color brush.
    /// </summary>
    public class DecoderStateToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the enumeration to a brush.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Brushes are looked up in the application's resources on each call, so a change to
            // the resources shows the next time the binding updates. TryFindResource returns null
            // rather than throwing when a key is missing.
            var resources = Application.Current;

            // The type test means null or any other type skips the switch and gets the default
            // brush instead of throwing.
            if (value is Garvevik.Types.DecoderState)
            {
                switch ((Garvevik.Types.DecoderState)value)
                {
                    case Garvevik.Types.DecoderState.Ready: 
                        return resources.TryFindResource("OEM.DecoderSettings.State.Ready.BackgroundBrush.Key");
                    case Garvevik.Types.DecoderState.Decoding:
                        return resources.TryFindResource("OEM.DecoderSettings.State.Decoding.BackgroundBrush.Key");
                    case Garvevik.Types.DecoderState.AttemptingConnect:
                        return resources.TryFindResource("OEM.DecoderSettings.State.AttemptingConnect.BackgroundBrush.Key");
                    case Garvevik.Types.DecoderState.Connecting:
                        return resources.TryFindResource("OEM.DecoderSettings.State.Connecting.BackgroundBrush.Key");
                    case Garvevik.Types.DecoderState.Initializing:
                        return resources.TryFindResource("OEM.DecoderSettings.State.Initializing.BackgroundBrush.Key");
                    case Garvevik.Types.DecoderState.LocalDecoding:
                        return resources.TryFindResource("OEM.DecoderSettings.State.LocalDecoding.BackgroundBrush.Key");
                }
            }

            // Reached for non-state values and for any state not listed above.
            return resources.TryFindResource("OEM.DecoderSettings.State.Default.BackgroundBrush.Key");
        }

        /// <summary>
        /// Convert from the brush to the enumeration. (Not supported).
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way, because any write back throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Computes the pixel height of preview text from a multi-binding of element height, a font
    /// size scale factor and an optional outline flag.
    /// </summary>
    public class ENSFontSizeToTextPreviewConverter : MarkupExtension, IMultiValueConverter
    {
        public static readonly ENSFontSizeToTextPreviewConverter Instance = new ENSFontSizeToTextPreviewConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double elementHeightInPx = 0.0;
            double fontSizeScaleFactorFromView = 0.0;
            bool bShowOutlineInPreview = false;

            // Fewer than two inputs, or any input of the wrong type below, yields 0.0 instead of
            // throwing. Unresolved bindings arrive as UnsetValue, which fails these type tests, so
            // the preview height stays at zero.
            if (values.Length < 2) return 0.0;

            // The height must arrive boxed as a uint exactly; an int or double height fails this
            // test and gives 0.0.
            if (!(values[0] is uint)) return 0.0;
            elementHeightInPx = (uint)values[0];

            if (!(values[1] is double)) return 0.0;
            fontSizeScaleFactorFromView = (double)values[1];

            // The third input is optional. When present it must be a bool, and a wrong type
            // returns 0.0 even though the first two inputs were valid.
            if (values.Length > 2)
            {
                if (!(values[2] is bool)) return 0.0;
                bShowOutlineInPreview = (bool)values[2];
            }

            // The element height is scaled against a 1080-pixel reference, then by the view
            // model's normalized placement height and by the view's scale factor. For example, a
            // 540-pixel element gets half the result of a 1080-pixel element, and a scale factor
            // of 2 doubles it.
            double maxCharacterHeightPx = elementHeightInPx / 1080.0 * Sv2DecENSViewModel.NormalizedEnsPlacement.Height * fontSizeScaleFactorFromView;
            double textHeightPx = maxCharacterHeightPx;
            if (bShowOutlineInPreview)
            {
                // The outline adds an eighth of the character height on each side, a quarter in
                // total: a 16-pixel character height becomes 16 + 2 × 2 = 20 pixels.
                double outlineThicknessPx = 2 * (maxCharacterHeightPx / 8);
                textHeightPx += outlineThicknessPx;
            }
            return textHeightPx;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: writing back yields null.
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Markup usage receives the shared static instance, which works because Convert reads
            // no instance state.
            return Instance;
        }
    }

    /// <summary>
    /// Converts a monitor layout value to its enumeration member name and parses a name back.
    /// </summary>
    public class MonitorLayoutTypeToStringConverter : MarkupExtension, IValueConverter
    {
        private static readonly MonitorLayoutTypeToStringConverter Instance = new MonitorLayoutTypeToStringConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case MonitorLayoutType displayType:
                    // Enum.GetName returns null for a number that is not a defined member. Null
                    // and every other type throw NotImplementedException, so the binding source
                    // must be this enumeration.
                    return Enum.GetName(displayType.GetType(), displayType);
                default:
                    throw new NotImplementedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case string valueAsString:
                    // Enum.Parse is case-sensitive here and throws ArgumentException for a name
                    // that is not a member. A numeric string such as "2" also parses, giving
                    // whatever value that number has in the enumeration.
                    return (MonitorLayoutType)Enum.Parse(typeof(MonitorLayoutType), valueAsString);
                case MonitorLayoutType valueAsType:
                    // A value that is already the enumeration is passed through unchanged.
                    return valueAsType;
                default:
                    // Null or any other type becomes null instead of throwing, unlike Convert.
                    return null;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }
    
    /// <summary>
    /// Applies the same name round-trip as the monitor layout converter to ScalingType.
    /// </summary>
    public class Sv2DecScalingTypeToStringConverter : MarkupExtension, IValueConverter
    {
        private static readonly Sv2DecScalingTypeToStringConverter Instance = new Sv2DecScalingTypeToStringConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case ScalingType displayType:
                    return Enum.GetName(displayType.GetType(), displayType);
                default:
                    throw new NotImplementedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case string valueAsString:
                    // Throws ArgumentException for text that is not a member name, compared
                    // case-sensitively.
                    return (ScalingType)Enum.Parse(typeof(ScalingType), valueAsString);
                case ScalingType valueAsType:
                    return valueAsType;
                default:
                    return null;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }

    /// <summary>
    /// Maps ScalingType to a WPF Stretch through a fixed table, and maps a Stretch back through the
    /// inverse of that table.
    /// </summary>
    public class Sv2DecScalingTypeToWPFStretchConverter : MarkupExtension, IValueConverter
    {
        private static readonly Sv2DecScalingTypeToWPFStretchConverter Instance = new Sv2DecScalingTypeToWPFStretchConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case ScalingType displayType:
                    Stretch stretch;
                    // A ScalingType missing from the table renders as Stretch.None, the same as
                    // ScalingType.None.
                    if (!ScalingTypeToStrechLookup.TryGetValue(displayType, out stretch))
                    {
                        stretch = Stretch.None;
                    }
                    return stretch;
                default:
                    // Null and other types throw, so the source must be a ScalingType.
                    throw new NotImplementedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case Stretch stretch:
                    ScalingType scalingType;
                    // Stretch.UniformToFill has no entry in the inverse table, so it converts back
                    // to ScalingType.None.
                    if (!StrechToScalingTypeLookup.TryGetValue(stretch, out scalingType))
                    {
                        scalingType = ScalingType.None;
                    }
                    return scalingType;
                default:
                    return null;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }

        /// <summary>
        /// Keep maps to Uniform, which preserves aspect ratio, while Fill stretches each axis
        /// independently. This table must be declared before the inverse below, because static
        /// fields initialize in textual order and the inverse reads it.
        /// </summary>
        private static readonly Dictionary<ScalingType, Stretch> ScalingTypeToStrechLookup = new Dictionary<ScalingType, Stretch>()
        {
            { ScalingType.None, Stretch.None },
            { ScalingType.Fill, Stretch.Fill },
            { ScalingType.Keep, Stretch.Uniform }
        };

        /// <summary>
        /// Built by swapping keys and values, so each Stretch may appear only once in the table
        /// above. A duplicate would make ToDictionary throw ArgumentException during type
        /// initialization, leaving the whole converter unusable.
        /// </summary>
        private static readonly Dictionary<Stretch, ScalingType> StrechToScalingTypeLookup = ScalingTypeToStrechLookup.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
    }


    /// <summary>
    /// Converts one of the RS232Mode enumeration values into a friendly string.
    /// </summary>
    [ValueConversion(typeof(RS232Mode), typeof(string))]
    public class Sv2DecRS232ModeToTextConverter : IValueConverter
    {
        /// <summary>
        /// These are the same resource keys as in the enable mode converter, so both converters
        /// show identical text for the three shared modes.
        /// </summary>
        private static readonly String DisabledText = AppCommon.StringProvider.LoadString("Rs232Disabled");
        private static readonly String Rs232ConduitModeText = AppCommon.StringProvider.LoadString("Rs232ConduitMode");
        private static readonly String Rs232TcpModeText = AppCommon.StringProvider.LoadString("Rs232TcpMode");


        /// <summary>
        /// Convert from the enumeration to the string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the casts in the other fixed-text converters, this test makes a wrongly typed
            // value return null instead of throwing.
            if (!(value is RS232Mode))
            {
                return null;
            }

            switch ((RS232Mode)value)
            {
                case RS232Mode.DISABLED: return DisabledText;
                case RS232Mode.CONDUIT: return Rs232ConduitModeText;
                case RS232Mode.TCP: return Rs232TcpModeText;
            }

            return DisabledText;
        }

        /// <summary>
        /// Convert from the string to the enumeration.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }

            String text = value as String;

            RS232Mode rs232Mode;
            if (text == DisabledText)
            {
                rs232Mode = RS232Mode.DISABLED;
            }
            else if (text == Rs232ConduitModeText)
            {
                rs232Mode = RS232Mode.CONDUIT;
            }
            else if (text == Rs232TcpModeText)
            {
                rs232Mode = RS232Mode.TCP;
            }
            else
            {
                // Text that matches none of the three, including a non-string value, converts to
                // DISABLED, the same member that unknown values display as.
                rs232Mode = RS232Mode.DISABLED;
            }

            return rs232Mode;
        }
    }    

    /// <summary>
    /// Tests whether each bound value is an instance of the configured Type and combines the
    /// results with AND, OR or XOR. The combined result is optionally inverted.
    /// </summary>
    public class TypeToBooleanConverter : MarkupExtension, IValueConverter, IMultiValueConverter
    {
        private static readonly KVMClient.ILogger Log = KVMClient.LoggerManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cache of converters shared by every XAML use, keyed by Type, Invert and OperationMode.
        /// Entries are added here and never removed.
        /// </summary>
        private static readonly Dictionary<Tuple<Type, bool, Operation>, TypeToBooleanConverter> Dictionary = new Dictionary<Tuple<Type, bool, Operation>, TypeToBooleanConverter>();

        public enum Operation
        {
            AND, OR, XOR
        }

        /// <summary>
        /// Defaults to DependencyObject, so without a Type setting any value deriving from it tests
        /// true.
        /// </summary>
        public Type Type { get; set; } = typeof(DependencyObject);
        public bool Invert { get; set; }
        /// <summary>
        /// Defaults to AND, the first member of the enum.
        /// </summary>
        public Operation OperationMode { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A single binding is treated as a one-element list. With one element, AND, OR and XOR
            // all return that element's test result, so OperationMode has no effect here.
            return Convert(new []{value}, targetType, parameter, culture);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The sequence is evaluated lazily inside ComputeOperation. AND stops at the first
            // false and OR at the first true, so later unset values may never be inspected or
            // logged.
            var boolValues =
                values.Select(p =>
                {
                    // If the binding result came back unset, there was an error up the chain and we'll return false.
                    if (DependencyProperty.UnsetValue == p)
                    {
                        Log.Error("Unexpected binding error.", "Convert");
                        return false;
                    }

                    // IsAssignableFrom returns false for a null type, so a null value counts as
                    // false. Derived types count as true: with Type set to FrameworkElement, a
                    // Button value tests true.
                    return Type.IsAssignableFrom(p?.GetType());
                });

            // The XOR with Invert flips the combined result when Invert is set. For example, OR
            // over values testing false and true gives true, or false when inverted.
            return ComputeOperation(boolValues) ^ Invert;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unsupported
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Unsupported
            return null;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The lock serializes access to the shared dictionary, which does not support
            // concurrent modification.
            lock (Dictionary)
            {
                var key = Tuple.Create(Type, Invert, OperationMode);
                // The instance built from markup only carries the settings. Callers receive the
                // cached converter for the same settings, created and stored on first request, so
                // identical markup across views shares one instance.
                if (!Dictionary.TryGetValue(key, out var retVal))
                {
                    retVal = new TypeToBooleanConverter
                    {
                        Type = Type,
                        Invert = Invert,
                        OperationMode = OperationMode
                    };

                    Dictionary.Add(key, retVal);
                }
                return retVal;
            }
        }

        /// <summary>
        /// Empty input gives true for AND and false for OR, while XOR over an empty sequence throws
        /// InvalidOperationException from Aggregate. XOR is true when an odd number of values are
        /// true, so true, true, true gives true.
        /// </summary>
        private bool ComputeOperation(IEnumerable<bool> values)
        {
            switch (OperationMode)
            {
                case Operation.AND:
                    return values.All(p => p);
                case Operation.OR:
                    return values.Any(p => p);
                case Operation.XOR:
                    return values.Aggregate((accum, value) => accum ^ value);
                default:
                    // Reached only for an OperationMode value outside the three defined members,
                    // such as a cast integer.
                    throw new NotImplementedException($"The operation {OperationMode} is not supported.");
            }
        }
    }
}
