using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// One stream of a decoder: where it comes from, its delays and the part of it that is shown.
    /// </summary>
    [DataContract, Serializable]
    public class DecodeStreamData
    {
        [DataMember]
        public string StreamAddress { get; set; }

        [DataMember]
        public StreamingProtocol StreamingProtocol { get; set; }

        /// <summary>
        /// Network latency in milliseconds.
        /// </summary>
        [DataMember]
        public int Latency { get; set; }

        /// <summary>
        /// How late a frame may be, in milliseconds, before it is dropped.
        /// </summary>
        [DataMember]
        public int MaxLateness { get; set; }

        /// <summary>
        /// Delay before a frame is shown, in milliseconds.
        /// </summary>
        [DataMember]
        public int RenderDelay { get; set; }

        /// <summary>
        /// Only the Viewport part of the stream is shown.
        /// </summary>
        [DataMember]
        public bool EnableViewport { get; set; }

        [DataMember]
        public Viewport Viewport { get; set; }
    }
}
