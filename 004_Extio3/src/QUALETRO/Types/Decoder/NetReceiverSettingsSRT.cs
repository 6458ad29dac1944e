using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of an SRT network receiver.
    /// </summary>
    [DataContract, Serializable]
    public class NetReceiverSettingsSRT : NetReceiverSettingsBase
    {
        /// <summary>
        /// Whether the decoder calls the encoder, listens for it or meets it (rendezvous).
        /// </summary>
        [DataMember]
        public SrtConnectionMode SrtMode { get; set; }

        /// <summary>
        /// The SRT latency, in milliseconds.
        /// </summary>
        [DataMember]
        public int Latency { get; set; }

        /// <summary>
        /// The passphrase of an encrypted stream; null or empty for none.
        /// </summary>
        [DataMember]
        public string Passphrase { get; set; }

        /// <summary>
        /// The length of the encryption key (16, 24 or 32 bytes); 0 for none.
        /// </summary>
        [DataMember]
        public uint EncryptionKeyLength { get; set; }
    }
}
