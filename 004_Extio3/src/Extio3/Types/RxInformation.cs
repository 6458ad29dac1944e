using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Information specific to receivers (read only).
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Information specific to receivers.")]
    public class RxInformation : IDeepCloneable
    {
        /// <summary>
        /// Id of the current connection: the Uuid of a transmitter or the id of an aggregation; null when disconnected.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectionId), Description = "Id of the current connection: the Uuid of a transmitter or the id of an aggregation; null when disconnected.", IsRequired = false)]
        public string ConnectionId { get; set; }

        /// <summary>
        /// Name of the current connection, or null when disconnected.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectionName), Description = "Name of the current connection, or null when disconnected.", IsRequired = false)]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Uuid of the connected transmitter, or null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectedTransmitterUuid), Description = "Uuid of the connected transmitter, or null.", IsRequired = false)]
        public string ConnectedTransmitterUuid { get; set; }

        /// <summary>
        /// Mapping of the current connection, or null when disconnected.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AppliedConnectionMapping), Description = "Mapping of the current connection, or null when disconnected.", IsRequired = false)]
        public ConnectionMapping AppliedConnectionMapping { get; set; }

        /// <summary>
        /// Mark of the aggregation configurations; grows when they change.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AggregationsMark), Description = "Mark of the aggregation configurations; grows when they change.", IsRequired = true)]
        public long AggregationsMark { get; set; }

        /// <summary>
        /// Uuids of the transmitters the receiver detects.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TransmittersDetected), Description = "Uuids of the transmitters the receiver detects.", IsRequired = false, AllowMultiple = true)]
        public HashSet<string> TransmittersDetected { get; set; }

        /// <summary>
        /// Uuids of the transmitters the logged-in user may connect to.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TransmittersAuthorizedForLoggedInUser), Description = "Uuids of the transmitters the logged-in user may connect to.", IsRequired = false, AllowMultiple = true)]
        public HashSet<string> TransmittersAuthorizedForLoggedInUser { get; set; }

        /// <summary>
        /// Indicates whether a user is logged in on the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsUserLoggedIn), Description = "Indicates whether a user is logged in on the receiver.", IsRequired = true)]
        public bool IsUserLoggedIn { get; set; }

        /// <summary>
        /// Indicates whether the user of the receiver chose the language of the on-screen display.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsLanguageSetByRxUser), Description = "Indicates whether the user of the receiver chose the language of the on-screen display.", IsRequired = true)]
        public bool IsLanguageSetByRxUser { get; set; }

        /// <summary>
        /// Indicates whether the user of the receiver chose the keyboard layout.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsKeyboardSetByRxUser), Description = "Indicates whether the user of the receiver chose the keyboard layout.", IsRequired = true)]
        public bool IsKeyboardSetByRxUser { get; set; }

        /// <summary>
        /// USB devices connected to the receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(USBDevices), Description = "USB devices connected to the receiver.", IsRequired = false, AllowMultiple = true)]
        public List<USBDeviceInfo> USBDevices { get; set; } = new List<USBDeviceInfo>();

        /// <summary>
        /// Progress of the scan of addresses and networks for transmitters; null when the receiver never scanned.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IPScanInfo), Description = "Progress of the scan of addresses and networks for transmitters.", IsRequired = false)]
        public IPScanInfo IPScanInfo { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new RxInformation instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new RxInformation());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, an RxInformation; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is RxInformation target)
            {
                target.ConnectionId = ConnectionId;
                target.ConnectionName = ConnectionName;
                target.ConnectedTransmitterUuid = ConnectedTransmitterUuid;
                target.AppliedConnectionMapping = AppliedConnectionMapping?.DeepClone() as ConnectionMapping;
                target.AggregationsMark = AggregationsMark;
                target.TransmittersDetected = TransmittersDetected != null ? new HashSet<string>(TransmittersDetected) : null;
                target.TransmittersAuthorizedForLoggedInUser = TransmittersAuthorizedForLoggedInUser != null ? new HashSet<string>(TransmittersAuthorizedForLoggedInUser) : null;
                target.IsUserLoggedIn = IsUserLoggedIn;
                target.IsLanguageSetByRxUser = IsLanguageSetByRxUser;
                target.IsKeyboardSetByRxUser = IsKeyboardSetByRxUser;
                target.USBDevices = USBDevices?.Select(d => d?.DeepClone() as USBDeviceInfo).ToList();
                target.IPScanInfo = IPScanInfo?.DeepClone() as IPScanInfo;
            }
            return obj;
        }
    }
}
