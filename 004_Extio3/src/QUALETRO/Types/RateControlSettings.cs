using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// How an encoder keeps its bit rate in bounds.
    /// </summary>
    [DataContract, Serializable]
    public class RateControlSettings
    {
        /// <summary>
        /// Highest bit rate, in bits per second.
        /// </summary>
        [DataMember]
        public int MaxBitrate { get; set; }
    }
}
