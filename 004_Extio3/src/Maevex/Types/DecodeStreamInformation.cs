using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Frame size and rate measured on a decoded stream.
    /// </summary>
    [DataContract, Serializable]
    public class DecodeStreamInformation
    {
        [DataMember]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Frames per second.
        /// </summary>
        [DataMember]
        public double FrameRate { get; set; }
    }
}
