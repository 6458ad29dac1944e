using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Information read from a decoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class DecoderInfoData
    {
        [DataMember]
        public DecoderState State { get; set; }

        /// <summary>
        /// State and measured values of each decoded stream.
        /// </summary>
        [DataMember]
        public Dictionary<DecodeStreamId, DecodeStreamInfoPair> InfoByStreamId { get; set; }

        /// <summary>
        /// A fail-safe media file was uploaded to the unit.
        /// </summary>
        [DataMember]
        public bool IsFailsafeFilePresent { get; set; }
    }
}
