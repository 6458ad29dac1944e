using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// State of a stream an encoder sends.
    /// </summary>
    [DataContract, Serializable]
    public class StreamInformation
    {
        /// <summary>
        /// ID of the streamer module that sends the stream.
        /// </summary>
        [DataMember]
        public Guid StreamerModuleID { get; set; }

        /// <summary>
        /// True when the unit holds the credentials (e.g. the passphrase) of the stream.
        /// </summary>
        [DataMember]
        public bool AreCredentialsSet { get; set; }
    }
}
