using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// An existing connection of a unit, as returned by the RetrieveConnectionDetails request.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Details about an existing connection.")]
    public class ConnectionDetails
    {
        /// <summary>
        /// Id of the connection: the Uuid of a transmitter or the id of an aggregation.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectionId), Description = "Id of the connection: the Uuid of a transmitter or the id of an aggregation.", IsRequired = true)]
        public string ConnectionId { get; set; }

        /// <summary>
        /// Name of the connection.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectionName), Description = "Name of the connection.", IsRequired = false)]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Uuids of the transmitters taking part in the connection.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TransmitterUuids), Description = "Uuids of the transmitters taking part in the connection.", IsRequired = true, AllowMultiple = true)]
        public HashSet<string> TransmitterUuids { get; set; }
    }
}
