using System;
using System.Collections.Generic;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Base of the view models of one streamer output of an encoder. It edits the settings every
    /// streamer has (name, start action, network interface, base port) straight in the module's
    /// settings and computes the invalid flags they can raise; each protocol adds its own.
    /// </summary>
    public abstract class Sv2StreamerBaseViewModel : Sv2ModuleViewModelBase
    {
        private readonly StreamerSettings settings;
        private InvalidProperty invalidProperties;
        private bool enableRoutingSchemeControl = true;

        protected Sv2StreamerBaseViewModel(IModule streamerModule,
                                           IModule referenceStreamerModule,
                                           Pipeline pipeline,
                                           StreamerSettings settings,
                                           string unitAddress,
                                           List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
                                           DateTime currentDeviceTime)
            : base(streamerModule, referenceStreamerModule, pipeline, currentDeviceTime)
        {
            this.settings = settings;
            UnitAddress = unitAddress;
            AvailableStreamingNetworkInterfaces = availableStreamingNetworkInterfaces ?? new List<StreamingNetworkInterfaceViewModel>();
        }

        /// <summary>
        /// Every flag a streamer can raise; each protocol masks out the ones that do not apply.
        /// </summary>
        [Flags]
        public enum InvalidProperty
        {
            None = 0,
            FriendlyName = 1 << 0,
            StreamURI = 1 << 1,
            BasePort_OutOfRange = 1 << 2,
            BasePort_BadGranularity = 1 << 3,
            BasePort_AlreadyInUse = 1 << 4,
            UsingIncompatibleMetadata = 1 << 5,
            ForceLocalDestination = 1 << 6,
            TimeToLive = 1 << 7,
            MulticastAddress = 1 << 8,
            IPv6MulticastAddress = 1 << 9,
            UnicastAddress = 1 << 10,
            IPv6UnicastAddress = 1 << 11,
            PassphraseRequired = 1 << 12,
            LowLatency = 1 << 13,
            RTSPPort = 1 << 14,
            PathSuffix_InvalidChar = 1 << 15,
            PathSuffix_AlreadyInUse = 1 << 16,
            RtmpPushLocationRequired = 1 << 17,
            RtmpPushLocationInvalid = 1 << 18,
            RtmpUserNameRequired = 1 << 19,
            RtmpPasswordRequired = 1 << 20,
            CdnStreamingHostServerRequired = 1 << 21,
            CdnStreamingKeyRequired = 1 << 22,
            CdnApiKeyRequired = 1 << 23,
            CdnServerDataOutofSync = 1 << 24,
            LiveStreamNameRequired = 1 << 25,
            LiveStreamNotCreated = 1 << 26,
        }

        public string UnitAddress { get; private set; }

        public List<StreamingNetworkInterfaceViewModel> AvailableStreamingNetworkInterfaces { get; private set; }

        /// <summary>
        /// Told from the settings type; protocols whose settings type is shared override it.
        /// </summary>
        public virtual StreamingProtocol Protocol
        {
            get
            {
                if (settings is HLSSettings)
                {
                    return StreamingProtocol.HLS;
                }

                if (settings is SRTSettings)
                {
                    return StreamingProtocol.SRT;
                }

                if (settings is MPEG2TSSettings)
                {
                    return StreamingProtocol.UDP_MP2TS;
                }

                return StreamingProtocol.RTMP;
            }
        }

        public InvalidProperty InvalidProperties
        {
            get { return invalidProperties; }
            set
            {
                if (invalidProperties != value)
                {
                    invalidProperties = value;
                    SignalPropertyChanged(nameof(InvalidProperties));
                }
            }
        }

        public string FriendlyName
        {
            get { return settings.FriendlyName; }
            set
            {
                if (settings.FriendlyName != value)
                {
                    settings.FriendlyName = value;
                    SignalPropertyChanged(nameof(FriendlyName));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public UserAction UserAction
        {
            get { return settings.UserAction; }
            set
            {
                if (settings.UserAction != value)
                {
                    settings.UserAction = value;
                    SignalPropertyChanged(nameof(UserAction));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public ActionButtonID ActionButtonID
        {
            get { return settings.ActionButtonID; }
            set
            {
                if (settings.ActionButtonID != value)
                {
                    settings.ActionButtonID = value;
                    SignalPropertyChanged(nameof(ActionButtonID));
                    UpdateAreSettingsDirty();
                }
            }
        }

        /// <summary>
        /// The address the stream leaves the unit from: an address of one of its interfaces, or one
        /// of the automatic choices. A change is passed on to the protocol, which may switch between
        /// its IPv4 and IPv6 settings.
        /// </summary>
        public string StreamSourceAddress
        {
            get { return settings.StreamSourceAddress; }
            set
            {
                if (settings.StreamSourceAddress != value)
                {
                    settings.StreamSourceAddress = value;
                    SignalPropertyChanged(nameof(StreamSourceAddress));
                    PropagateStreamingNetworkInterfaceChange();
                    UpdateAreSettingsDirty();
                    RefreshHasInvalidSettings();
                }
            }
        }

        public int BasePort
        {
            get { return settings.BasePort; }
            set
            {
                if (settings.BasePort != value)
                {
                    settings.BasePort = value;
                    SignalPropertyChanged(nameof(BasePort));
                    UpdateAreSettingsDirty();
                    UpdateHasInvalidSettings();
                }
            }
        }

        public int MinStreamingBasePort
        {
            get { return 1024; }
        }

        public int MaxStreamingBasePort
        {
            get { return 65534; }
        }

        /// <summary>
        /// Streams use a pair of ports (data and control), so the base port must be even.
        /// </summary>
        public int StreamingBasePortGranularity
        {
            get { return 2; }
        }

        public int MinTimeToLive
        {
            get { return 1; }
        }

        public int MaxTimeToLive
        {
            get { return 255; }
        }

        public bool EnableRoutingSchemeControl
        {
            get { return enableRoutingSchemeControl; }
            set
            {
                if (enableRoutingSchemeControl != value)
                {
                    enableRoutingSchemeControl = value;
                    SignalPropertyChanged(nameof(EnableRoutingSchemeControl));
                }
            }
        }

        /// <summary>
        /// The name a new streamer of this protocol gets: its resource text, else the protocol's name.
        /// </summary>
        public virtual string GetDefaultFriendlyName()
        {
            return StringProvider.LoadString(Protocol) ?? Protocol.ToString();
        }

        /// <summary>
        /// Called after the source address changed, so the protocol can follow the new IP version.
        /// </summary>
        public virtual void PropagateStreamingNetworkInterfaceChange()
        {
        }

        /// <summary>
        /// The address the stream is reached at: the chosen interface address, or the unit's own
        /// address when the choice is automatic.
        /// </summary>
        public string GetStreamSourceAddress()
        {
            string address = settings.StreamSourceAddress;
            if (string.IsNullOrWhiteSpace(address)
                || address == StreamSourceAddressAutomatic.Ipv4
                || address == StreamSourceAddressAutomatic.Ipv6)
            {
                return UnitAddress ?? string.Empty;
            }

            return address;
        }

        /// <summary>
        /// The flags of the settings every streamer has; each protocol adds its own to these.
        /// </summary>
        protected InvalidProperty GetBaseInvalidProperties()
        {
            InvalidProperty result = InvalidProperty.None;

            if (string.IsNullOrWhiteSpace(settings.FriendlyName))
            {
                result |= InvalidProperty.FriendlyName;
            }

            if (string.IsNullOrWhiteSpace(GetStreamSourceAddress()))
            {
                result |= InvalidProperty.StreamURI;
            }

            if (settings.BasePort < MinStreamingBasePort || settings.BasePort > MaxStreamingBasePort)
            {
                result |= InvalidProperty.BasePort_OutOfRange;
            }
            else if (settings.BasePort % StreamingBasePortGranularity != 0)
            {
                result |= InvalidProperty.BasePort_BadGranularity;
            }

            return result;
        }
    }
}
