using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Settings specific to transmitters.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Settings specific to transmitters.")]
    public class TxSettings : IDeepCloneable
    {
        /// <summary>
        /// Indicates whether the name of the connected user is shown.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ShowConnectedUser), Description = "Indicates whether the name of the connected user is shown.", IsRequired = true)]
        public bool ShowConnectedUser { get; set; }

        /// <summary>
        /// Indicates whether previews of the inputs are sent while a user is connected.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ShowPreviewsWhenUserConnected), Description = "Indicates whether previews of the inputs are sent while a user is connected.", IsRequired = true)]
        public bool ShowPreviewsWhenUserConnected { get; set; }

        /// <summary>
        /// Indicates whether the advanced display modes are offered.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsAdvancedDisplayModesEnabled), Description = "Indicates whether the advanced display modes are offered.", IsRequired = true)]
        public bool IsAdvancedDisplayModesEnabled { get; set; }

        /// <summary>
        /// Indicates whether the local console of the transmitter can be used.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AllowLocalConsole), Description = "Indicates whether the local console of the transmitter can be used.", IsRequired = true)]
        public bool AllowLocalConsole { get; set; }

        /// <summary>
        /// Indicates whether the video stream is encrypted.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsStreamEncrypted), Description = "Indicates whether the video stream is encrypted.", IsRequired = true)]
        public bool IsStreamEncrypted { get; set; }

        /// <summary>
        /// Whether other receivers may join as guests while a user is connected.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(GuestConstraint), Description = "Whether other receivers may join as guests while a user is connected.", IsRequired = true)]
        public GuestConnectionConstraint GuestConstraint { get; set; }

        /// <summary>
        /// How the streams are carried over the network.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RoutingScheme), Description = "How the streams are carried over the network.", IsRequired = true)]
        public RoutingScheme RoutingScheme { get; set; }

        /// <summary>
        /// Quality of the video encoding.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EncodingQuality), Description = "Quality of the video encoding.", IsRequired = true)]
        public EncodingQualityLevel EncodingQuality { get; set; }

        /// <summary>
        /// How strongly the bit rate is reduced when the network is congested.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(NetworkCongestionControl), Description = "How strongly the bit rate is reduced when the network is congested.", IsRequired = true)]
        public NetworkCongestionControlLevel NetworkCongestionControl { get; set; }

        /// <summary>
        /// IPv4 multicast address of each stream, in the order of the inputs.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MulticastAddresses), Description = "IPv4 multicast address of each stream, in the order of the inputs.", IsRequired = false, AllowMultiple = true)]
        public List<string> MulticastAddresses { get; set; }

        /// <summary>
        /// IPv6 multicast address of each stream, in the order of the inputs.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MulticastAddressesIPv6), Description = "IPv6 multicast address of each stream, in the order of the inputs.", IsRequired = false, AllowMultiple = true)]
        public List<string> MulticastAddressesIPv6 { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new TxSettings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new TxSettings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a TxSettings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is TxSettings target)
            {
                target.ShowConnectedUser = ShowConnectedUser;
                target.ShowPreviewsWhenUserConnected = ShowPreviewsWhenUserConnected;
                target.IsAdvancedDisplayModesEnabled = IsAdvancedDisplayModesEnabled;
                target.AllowLocalConsole = AllowLocalConsole;
                target.IsStreamEncrypted = IsStreamEncrypted;
                target.GuestConstraint = GuestConstraint;
                target.RoutingScheme = RoutingScheme;
                target.EncodingQuality = EncodingQuality;
                target.NetworkCongestionControl = NetworkCongestionControl;
                target.MulticastAddresses = MulticastAddresses != null ? new List<string>(MulticastAddresses) : null;
                target.MulticastAddressesIPv6 = MulticastAddressesIPv6 != null ? new List<string>(MulticastAddressesIPv6) : null;
            }
            return obj;
        }
    }
}
