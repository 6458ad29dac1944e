using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Video mode of a decoder output.
    /// </summary>
    [DataContract, Serializable]
    public class VideoOutMode
    {
        /// <summary>
        /// Pixel format of the output.
        /// </summary>
        [DataMember]
        public PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Video mode of the output.
        /// </summary>
        [DataMember]
        public VideoMode VideoMode { get; set; }
    }
}
