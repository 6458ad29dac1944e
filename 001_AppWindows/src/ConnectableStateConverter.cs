/*
 * Builds a text explaining why a device cannot be connected. The ConnectableState flags value is
 * checked flag by flag, and the localized message for each set flag goes on its own line. A
 * connectable state, or any input that is not a ConnectableState, yields an empty string;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using AppCommon;
using Extio3.Types;
using KVMClient;

namespace AppWindows
{
    public class ConnectableStateConverter : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type skips to the empty string at the end.
            if (values is ConnectableState)
            {
                var connectableState = (ConnectableState)values;
                // When IsConnectable reports true, an empty string is returned and no flags are
                // examined.
                if (connectableState.IsConnectable())
                {
                    return string.Empty;
                }

                // Messages are appended in the fixed order below, so a state with both Lost and
                // FirmwareVersionMismatch always lists the firmware message first.
                var sb = new StringBuilder();
                if (connectableState.HasFlag(ConnectableState.FirmwareVersionMismatch))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_FirmwareVersionMismatch"));
                }

                if (connectableState.HasFlag(ConnectableState.WhiteListMismatch))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_WhiteListMismatch"));
                }

                if (connectableState.HasFlag(ConnectableState.Unresponsive))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_Unresponsive"));
                }

                if (connectableState.HasFlag(ConnectableState.Lost))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_Lost"));
                }

                if(connectableState.HasFlag(ConnectableState.LongTimeNoSignal))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_LongTimeNoSignal"));
                }

                if (connectableState.HasFlag(ConnectableState.KeepAliveKickOut))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_KeepAliveKickOut"));
                }

                // Either bandwidth-test flag, or both together, adds the one shared message once.
                if (connectableState.HasFlag(ConnectableState.ReceiverNetworkBandwidthTest) || connectableState.HasFlag(ConnectableState.TransmitterNetworkBandwidthTest))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_NetworkBandWidthTest"));
                }

                if (connectableState.HasFlag(ConnectableState.AggregationAllTxUnconnectable))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_AggregationAllTxUnconnectable"));
                }

                if (connectableState.HasFlag(ConnectableState.GuestNotAllowed))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_GuestNotAllowed"));
                }

                if (connectableState.HasFlag(ConnectableState.Unknown))
                {
                    sb.AppendLine(StringProvider.LoadString("ConnectableState_Unknown"));
                }

                // Trim drops the newline that AppendLine left after the last message, so two set
                // flags give two lines with no trailing line break.
                return sb.ToString().Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Text cannot be turned back into flags; any call throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
