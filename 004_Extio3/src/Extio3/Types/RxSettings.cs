using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Settings specific to receivers.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Settings specific to receivers.")]
    public partial class RxSettings : IDeepCloneable
    {
        /// <summary>
        /// Indicates whether transmitters can be selected only remotely, not from the on-screen display.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RemoteTransmitterSelectionOnly), Description = "Indicates whether transmitters can be selected only remotely, not from the on-screen display.", IsRequired = true)]
        public bool RemoteTransmitterSelectionOnly { get; set; }

        /// <summary>
        /// Indicates whether the on-screen display shows fewer details.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MinimizeOSDDetails), Description = "Indicates whether the on-screen display shows fewer details.", IsRequired = true)]
        public bool MinimizeOSDDetails { get; set; }

        /// <summary>
        /// Indicates whether every USB HID device is permitted, whatever the white list.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PermitAllUsbHidDevices), Description = "Indicates whether every USB HID device is permitted, whatever the white list.", IsRequired = true)]
        public bool PermitAllUsbHidDevices { get; set; }

        /// <summary>
        /// Indicates whether every USB non-HID device is permitted, whatever the white list.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PermitAllUsbNonHidDevices), Description = "Indicates whether every USB non-HID device is permitted, whatever the white list.", IsRequired = true)]
        public bool PermitAllUsbNonHidDevices { get; set; }

        /// <summary>
        /// Indicates whether the keyboard LEDs do not blink when no keyboard is usable.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(SuppressNoKeyboardLedBlinking), Description = "Indicates whether the keyboard LEDs do not blink when no keyboard is usable.", IsRequired = true)]
        public bool SuppressNoKeyboardLedBlinking { get; set; }

        /// <summary>
        /// Indicates whether a border shows the output that has the USB focus.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ShowUsbFocusBorderIndicator), Description = "Indicates whether a border shows the output that has the USB focus.", IsRequired = true)]
        public bool ShowUsbFocusBorderIndicator { get; set; }

        /// <summary>
        /// Indicates whether the digital audio output is muted while a headphone is connected.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MuteDigitalAudioOutWhenHeadphoneConnected), Description = "Indicates whether the digital audio output is muted while a headphone is connected.", IsRequired = true)]
        public bool MuteDigitalAudioOutWhenHeadphoneConnected { get; set; }

        /// <summary>
        /// Indicates whether audio cannot be configured from the on-screen display.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DisableOSDAudioConfiguration), Description = "Indicates whether audio cannot be configured from the on-screen display.", IsRequired = true)]
        public bool DisableOSDAudioConfiguration { get; set; }

        /// <summary>
        /// Indicates whether the monitors are put in power saving after a delay without video.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EnableMonitorPowerSaving), Description = "Indicates whether the monitors are put in power saving after a delay without video.", IsRequired = true)]
        public bool EnableMonitorPowerSaving { get; set; }

        /// <summary>
        /// Indicates whether the outputs favour compatibility with monitors over features.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MaximizeMonitorCompatibility), Description = "Indicates whether the outputs favour compatibility with monitors over features.", IsRequired = true)]
        public bool MaximizeMonitorCompatibility { get; set; }

        /// <summary>
        /// Indicates whether a generic image replaces the previews of the transmitters.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UseGenericPreview), Description = "Indicates whether a generic image replaces the previews of the transmitters.", IsRequired = true)]
        public bool UseGenericPreview { get; set; }

        /// <summary>
        /// Indicates whether the name of the connected source is shown.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ShowConnectedVideoSourceName), Description = "Indicates whether the name of the connected source is shown.", IsRequired = true)]
        public bool ShowConnectedVideoSourceName { get; set; }

        /// <summary>
        /// Indicates whether overlay messages stay hidden.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(KeepOverlayMessagesHidden), Description = "Indicates whether overlay messages stay hidden.", IsRequired = true)]
        public bool KeepOverlayMessagesHidden { get; set; }

        /// <summary>
        /// Indicates whether the user is logged out after a delay without activity.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EnableAutoLogOutWhenIdle), Description = "Indicates whether the user is logged out after a delay without activity.", IsRequired = true)]
        public bool EnableAutoLogOutWhenIdle { get; set; }

        /// <summary>
        /// Indicates whether the receiver reconnects automatically to its last source.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AutoReconnect), Description = "Indicates whether the receiver reconnects automatically to its last source.", IsRequired = true)]
        public bool AutoReconnect { get; set; }

        /// <summary>
        /// Delay without video before the monitors are put in power saving, in minutes.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MonitorPowerSavingDelay), Description = "Delay without video before the monitors are put in power saving, in minutes.", IsRequired = true)]
        public int MonitorPowerSavingDelay { get; set; }

        /// <summary>
        /// Delay without activity before the user is logged out, in minutes.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AutoLogOutWhenIdleDuration), Description = "Delay without activity before the user is logged out, in minutes.", IsRequired = true)]
        public int AutoLogOutWhenIdleDuration { get; set; }

        /// <summary>
        /// Language of the on-screen display.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DefaultOSDLanguage), Description = "Language of the on-screen display.", IsRequired = true)]
        public LocaleDetails DefaultOSDLanguage { get; set; }

        /// <summary>
        /// Keyboard layout used by the on-screen display.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DefaultOSDKeyboard), Description = "Keyboard layout used by the on-screen display.", IsRequired = true)]
        public KeyboardLayoutDetails DefaultOSDKeyboard { get; set; }

        /// <summary>
        /// IPv4 addresses scanned to find transmitters outside the multicast discovery.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IPV4AddressesToScan), Description = "IPv4 addresses scanned to find transmitters outside the multicast discovery.", IsRequired = true, AllowMultiple = true)]
        public HashSet<string> IPV4AddressesToScan { get; set; }

        /// <summary>
        /// IPv6 addresses scanned to find transmitters outside the multicast discovery.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IPV6AddressesToScan), Description = "IPv6 addresses scanned to find transmitters outside the multicast discovery.", IsRequired = true, AllowMultiple = true)]
        public HashSet<string> IPV6AddressesToScan { get; set; }

        /// <summary>
        /// Uuids of the transmitters kept ready for a fast switch.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FastSwitchUnits), Description = "Uuids of the transmitters kept ready for a fast switch.", IsRequired = true, AllowMultiple = true)]
        public HashSet<string> FastSwitchUnits { get; set; }

        /// <summary>
        /// Hot keys of the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(HotKeys), Description = "Hot keys of the receiver.", IsRequired = true)]
        public HotKeysSettings HotKeys { get; set; } = new HotKeysSettings();

        /// <summary>
        /// Layout of the monitors and the outputs that show it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PhysicalMonitorsLayout), Description = "Layout of the monitors and the outputs that show it.", IsRequired = true)]
        public PhysicalMonitorsLayout PhysicalMonitorsLayout { get; set; }

        /// <summary>
        /// Which sources the on-screen display lists.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FilterSourcesList), Description = "Which sources the on-screen display lists.", IsRequired = true)]
        public FilterSourcesList FilterSourcesList { get; set; }

        /// <summary>
        /// Indicates whether the link to the transmitters is a high bandwidth one.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsInternetLinkHighBandwidth), Description = "Indicates whether the link to the transmitters is a high bandwidth one.", IsRequired = true)]
        public bool IsInternetLinkHighBandwidth { get; set; }

        /// <summary>
        /// How strongly the bit rate is reduced when the network is congested.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(NetworkCongestionControl), Description = "How strongly the bit rate is reduced when the network is congested.", IsRequired = true)]
        public NetworkCongestionControlLevel NetworkCongestionControl { get; set; }

        /// <summary>
        /// Use of IGMP version 3.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IGMPv3), Description = "Use of IGMP version 3.", IsRequired = true)]
        public IGMPv3 IGMPv3 { get; set; }

        /// <summary>
        /// Where the back-channel audio is taken from.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AudioBackChannel), Description = "Where the back-channel audio is taken from.", IsRequired = true)]
        public RxBackChannelAudioSource AudioBackChannel { get; set; }

        /// <summary>
        /// Where the back-channel audio is sent.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AudioBackChannelDestination), Description = "Where the back-channel audio is sent.", IsRequired = true)]
        public RxBackChannelAudioDestination AudioBackChannelDestination { get; set; }

        /// <summary>
        /// Source of the headphone output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(HeadphoneAudioSource), Description = "Source of the headphone output.", IsRequired = true)]
        public AudioOutputSource HeadphoneAudioSource { get; set; }

        /// <summary>
        /// Source of the line out output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(LineoutAudioSource), Description = "Source of the line out output.", IsRequired = true)]
        public AudioOutputSource LineoutAudioSource { get; set; }

        /// <summary>
        /// What an output not used by the connection does.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UnmappedDisplayOutputBehaviour), Description = "What an output not used by the connection does.", IsRequired = true)]
        public RxUnmappedDisplayOutputBehaviour UnmappedDisplayOutputBehaviour { get; set; }

        /// <summary>
        /// Settings of the RS-232 port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Rs232), Description = "Settings of the RS-232 port.", IsRequired = false)]
        public Rs232Settings Rs232 { get; set; } = new Rs232Settings();

        /// <summary>
        /// USB devices permitted when not every device of their kind (HID or non-HID) is.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UsbDevicesWhiteList), Description = "USB devices permitted when not every device of their kind (HID or non-HID) is.", IsRequired = true, AllowMultiple = true)]
        public List<USBDeviceInfoBase> UsbDevicesWhiteList { get; set; } = new List<USBDeviceInfoBase>();

        /// <summary>
        /// Color of the border that shows the output with the USB focus.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(UsbFocusBorderIndicatorColor), Description = "Color of the border that shows the output with the USB focus.", IsRequired = false)]
        public ArgbPixel UsbFocusBorderIndicatorColor { get; set; }

        /// <summary>
        /// How the receiver connects to each transmitter, by Uuid of the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectionSettingsByTransmitters), Description = "How the receiver connects to each transmitter, by Uuid of the transmitter.", IsRequired = false)]
        public Dictionary<string, ConnectionSettings> ConnectionSettingsByTransmitters { get; set; }

        /// <summary>
        /// IPv4 networks scanned to find transmitters outside the multicast discovery.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IPV4NetworksToScan), Description = "IPv4 networks scanned to find transmitters outside the multicast discovery.", IsRequired = false, AllowMultiple = true)]
        public HashSet<IPV4Network> IPV4NetworksToScan { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new RxSettings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new RxSettings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, an RxSettings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is RxSettings target)
            {
                target.RemoteTransmitterSelectionOnly = RemoteTransmitterSelectionOnly;
                target.MinimizeOSDDetails = MinimizeOSDDetails;
                target.PermitAllUsbHidDevices = PermitAllUsbHidDevices;
                target.PermitAllUsbNonHidDevices = PermitAllUsbNonHidDevices;
                target.SuppressNoKeyboardLedBlinking = SuppressNoKeyboardLedBlinking;
                target.ShowUsbFocusBorderIndicator = ShowUsbFocusBorderIndicator;
                target.MuteDigitalAudioOutWhenHeadphoneConnected = MuteDigitalAudioOutWhenHeadphoneConnected;
                target.DisableOSDAudioConfiguration = DisableOSDAudioConfiguration;
                target.EnableMonitorPowerSaving = EnableMonitorPowerSaving;
                target.MaximizeMonitorCompatibility = MaximizeMonitorCompatibility;
                target.UseGenericPreview = UseGenericPreview;
                target.ShowConnectedVideoSourceName = ShowConnectedVideoSourceName;
                target.KeepOverlayMessagesHidden = KeepOverlayMessagesHidden;
                target.EnableAutoLogOutWhenIdle = EnableAutoLogOutWhenIdle;
                target.AutoReconnect = AutoReconnect;
                target.MonitorPowerSavingDelay = MonitorPowerSavingDelay;
                target.AutoLogOutWhenIdleDuration = AutoLogOutWhenIdleDuration;
                target.DefaultOSDLanguage = DefaultOSDLanguage?.DeepClone() as LocaleDetails;
                target.DefaultOSDKeyboard = DefaultOSDKeyboard?.DeepClone() as KeyboardLayoutDetails;
                target.IPV4AddressesToScan = IPV4AddressesToScan != null ? new HashSet<string>(IPV4AddressesToScan) : null;
                target.IPV6AddressesToScan = IPV6AddressesToScan != null ? new HashSet<string>(IPV6AddressesToScan) : null;
                target.FastSwitchUnits = FastSwitchUnits != null ? new HashSet<string>(FastSwitchUnits) : null;
                target.HotKeys = HotKeys?.DeepClone() as HotKeysSettings;
                target.PhysicalMonitorsLayout = PhysicalMonitorsLayout != null ? new PhysicalMonitorsLayout(PhysicalMonitorsLayout.MonitorsLayout, PhysicalMonitorsLayout.OrderedOutputs) : null;
                target.FilterSourcesList = FilterSourcesList;
                target.IsInternetLinkHighBandwidth = IsInternetLinkHighBandwidth;
                target.NetworkCongestionControl = NetworkCongestionControl;
                target.IGMPv3 = IGMPv3;
                target.AudioBackChannel = AudioBackChannel;
                target.AudioBackChannelDestination = AudioBackChannelDestination;
                target.HeadphoneAudioSource = HeadphoneAudioSource;
                target.LineoutAudioSource = LineoutAudioSource;
                target.UnmappedDisplayOutputBehaviour = UnmappedDisplayOutputBehaviour;
                target.Rs232 = Rs232?.DeepClone() as Rs232Settings;
                target.UsbDevicesWhiteList = UsbDevicesWhiteList?.Select(d => d?.DeepClone() as USBDeviceInfoBase).ToList();
                target.UsbFocusBorderIndicatorColor = UsbFocusBorderIndicatorColor?.DeepClone() as ArgbPixel;
                target.ConnectionSettingsByTransmitters = ConnectionSettingsByTransmitters?.ToDictionary(e => e.Key, e => e.Value?.DeepClone() as ConnectionSettings);
                target.IPV4NetworksToScan = IPV4NetworksToScan != null ? new HashSet<IPV4Network>(IPV4NetworksToScan.Select(n => n != null ? new IPV4Network(n.Address, n.MaskBits) : null)) : null;
            }
            return obj;
        }
    }
}
