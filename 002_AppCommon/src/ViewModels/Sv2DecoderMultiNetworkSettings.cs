using QUALETRO.Types;
using QUALETRO.Types.Decoder;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The network page when several decoders are edited at once. Static addresses belong to one
    /// unit each, so only the addressing mode (DHCP or static) is compared and sent.
    /// </summary>
    public class Sv2DecoderMultiNetworkSettings : Sv2DecNetworkSettingsViewModel
    {
        public Sv2DecoderMultiNetworkSettings(ISv2DecoderSettingsViewModel parentSettingsViewModel)
            : base(parentSettingsViewModel)
        {
        }

        public override bool IsNetworkSettingsDirty(Settings settings)
        {
            EthernetInterface ethernetInterface = settings?.EthernetInterface;
            return ethernetInterface != null
                   && (EthernetInterface1.IPv4UseDhcp != (ethernetInterface.IPv4Mode != IPv4Mode.Static)
                       || EthernetInterface1.IPv6UseDhcp != (ethernetInterface.IPv6Mode != IPv6Mode.Static));
        }

        /// <summary>
        /// A unit set to static keeps its own addresses; only the mode is taken from here.
        /// </summary>
        public override void CopyToNetworkSettings(Settings settings)
        {
            EthernetInterface ethernetInterface = settings?.EthernetInterface;
            if (ethernetInterface != null)
            {
                ethernetInterface.IPv4Mode = EthernetInterface1.IPv4UseDhcp ? IPv4Mode.Dhcp : IPv4Mode.Static;
                ethernetInterface.IPv6Mode = EthernetInterface1.IPv6UseDhcp ? IPv6Mode.Dhcp : IPv6Mode.Static;
            }
        }
    }
}
