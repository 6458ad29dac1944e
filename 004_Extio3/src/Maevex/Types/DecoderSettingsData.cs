using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Settings of a decoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class DecoderSettingsData : SettingsData
    {
        /// <summary>
        /// What each decoded stream is received from and how it is shown.
        /// </summary>
        [DataMember]
        public Dictionary<DecodeStreamId, DecodeStreamData> StreamDataByStreamId { get; set; }

        /// <summary>
        /// Whether each stream is decoded (Start) or not (Stop).
        /// </summary>
        [DataMember]
        public Dictionary<DecodeStreamId, StreamAction> ActionByStreamId { get; set; }

        /// <summary>
        /// The fail-safe media file is shown when the stream is lost.
        /// </summary>
        [DataMember]
        public bool EnableFailsafe { get; set; }

        /// <summary>
        /// Seconds without stream before the fail-safe is shown.
        /// </summary>
        [DataMember]
        public int FailsafeDelay { get; set; }
    }
}
