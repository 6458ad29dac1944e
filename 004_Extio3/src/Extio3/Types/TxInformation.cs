using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Information specific to transmitters (read only).
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Information specific to transmitters.")]
    public class TxInformation
    {
        /// <summary>
        /// Uuid of the receiver connected to the transmitter, or null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectedReceiverUuid), Description = "Uuid of the receiver connected to the transmitter, or null.", IsRequired = false)]
        public string ConnectedReceiverUuid { get; set; }

        /// <summary>
        /// Name of the user logged in on the connected receiver, or null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectedUsername), Description = "Name of the user logged in on the connected receiver, or null.", IsRequired = false)]
        public string ConnectedUsername { get; set; }

        /// <summary>
        /// Uuids of the receivers connected as guests.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectedGuestReceiverUuids), Description = "Uuids of the receivers connected as guests.", IsRequired = false, AllowMultiple = true)]
        public HashSet<string> ConnectedGuestReceiverUuids { get; set; }

        /// <summary>
        /// Revision of the thumbnail of each input, by input port index; a new thumbnail has a higher revision.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ThumbnailRevisionByInput), Description = "Revision of the thumbnail of each input, by input port index; a new thumbnail has a higher revision.", IsRequired = false, AllowMultiple = true)]
        public Dictionary<int, ulong> ThumbnailRevisionByInput { get; set; }
    }
}
