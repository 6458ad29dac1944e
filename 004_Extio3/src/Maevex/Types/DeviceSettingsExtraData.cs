using System;
using System.Runtime.Serialization;
using KVMClient;

namespace Maevex.Types
{
    /// <summary>
    /// Settings of a unit that are not part of its encoder or decoder settings.
    /// </summary>
    [DataContract, Serializable]
    public class DeviceSettingsExtraData
    {
        /// <summary>
        /// Credentials of the network share an encoder records to.
        /// </summary>
        [DataMember]
        public Credentials NetworkShareCredentials { get; set; }
    }
}
