using System;
using System.Collections;
using AppCommon.ViewModels.Extensions;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// A network stream a decoder can receive: found on the network, or described by the user
    /// (protocol, address, port, SRT options, credentials). User-described streams are kept in the
    /// local stream list, so every value has a public setter. Two items are the same stream when
    /// their addresses are equal.
    /// </summary>
    public class Sv2DecNetReceiverStreamItemViewModel : ObservableObject, ISv2DecStreamItemViewModel, IEqualityComparer
    {
        private string friendlyName;
        private Uri uri;
        private bool isStreamBeingUsed;
        private bool hasProtectedContent;
        private bool areCredentialsRequired;

        public Sv2DecNetReceiverStreamItemViewModel()
        {
        }

        /// <summary>
        /// Describes the stream a receiver module of a pipeline reads.
        /// </summary>
        /// <summary>
        /// The item of the stream a network receiver of the pipeline reads, with the protocol of
        /// the receiver's kind.
        /// </summary>
        public Sv2DecNetReceiverStreamItemViewModel(NetReceiverSettingsBase settings)
        {
            friendlyName = settings?.FriendlyName;
            uri = settings?.Uri;
            StreamingProtocol = settings is NetReceiverSettingsSRT ? StreamingProtocol.SRT
                : settings is NetReceiverSettingsRTSP ? StreamingProtocol.RTSP
                : settings is NetReceiverSettingsRTP ? StreamingProtocol.Rtp
                : StreamingProtocol.UDP_MP2TS;
            RoutingScheme = settings?.RoutingScheme;
            EncoderUri = settings?.EncoderUri;
            Address = uri == null || uri.Host == "localhost" ? null : uri.Host;
            BasePort = uri == null || uri.Port < 0 ? (ushort)0 : (ushort)uri.Port;
            if (settings is NetReceiverSettingsSRT srt)
            {
                SrtMode = srt.SrtMode;
                Latency = srt.Latency;
                Passphrase = srt.Passphrase;
                EncryptionKeyLength = srt.EncryptionKeyLength;
            }
        }

        public IEqualityComparer DefaultComparer => this;

        public object Self => this;

        public Sv2DecodingViewModel.AStreamType StreamType => uri.ToSv2DecStreamType();

        public string FriendlyStreamType => StreamType.ToString();

        public string FriendlyName
        {
            get { return friendlyName; }
            set
            {
                if (friendlyName != value)
                {
                    friendlyName = value;
                    SignalPropertyChanged(nameof(FriendlyName));
                }
            }
        }

        public string SourceFriendlyName { get; set; }

        public Uri Uri
        {
            get { return uri; }
            set
            {
                if (uri != value)
                {
                    uri = value;
                    SignalPropertyChanged(nameof(Uri));
                    SignalPropertyChanged(nameof(PrettyUri));
                    SignalPropertyChanged(nameof(StreamType));
                }
            }
        }

        public Uri PrettyUri => uri;

        public bool IsManuallyDiscovered { get; set; }

        public bool IsStreamBeingUsed
        {
            get { return isStreamBeingUsed; }
            set
            {
                if (isStreamBeingUsed != value)
                {
                    isStreamBeingUsed = value;
                    SignalPropertyChanged(nameof(IsStreamBeingUsed));
                }
            }
        }

        public bool HasProtectedContent
        {
            get { return hasProtectedContent; }
            set
            {
                if (hasProtectedContent != value)
                {
                    hasProtectedContent = value;
                    SignalPropertyChanged(nameof(HasProtectedContent));
                }
            }
        }

        public bool AreCredentialsRequired
        {
            get { return areCredentialsRequired; }
            set
            {
                if (areCredentialsRequired != value)
                {
                    areCredentialsRequired = value;
                    SignalPropertyChanged(nameof(AreCredentialsRequired));
                }
            }
        }

        /// <summary>
        /// Network streams are never locked.
        /// </summary>
        public bool IsLocked => false;

        public StreamingProtocol StreamingProtocol { get; set; }

        public RoutingScheme? RoutingScheme { get; set; }

        /// <summary>
        /// The address the stream is received on (a multicast group, or a local address).
        /// </summary>
        public string Address { get; set; }

        public ushort BasePort { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public SrtConnectionMode SrtMode { get; set; }

        public int Latency { get; set; }

        public string Passphrase { get; set; }

        public uint EncryptionKeyLength { get; set; }

        /// <summary>
        /// The encoder the stream comes from, when known.
        /// </summary>
        public Uri EncoderUri { get; set; }

        public new bool Equals(object x, object y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            var xc = x as Sv2DecNetReceiverStreamItemViewModel;
            var yc = y as Sv2DecNetReceiverStreamItemViewModel;
            return xc != null && yc != null && xc.Uri == yc.Uri;
        }

        public int GetHashCode(object obj)
        {
            return (obj as Sv2DecNetReceiverStreamItemViewModel)?.Uri?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return friendlyName ?? uri?.ToString() ?? string.Empty;
        }
    }
}
