using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a local video output module.
    /// </summary>
    [DataContract, Serializable]
    public class LocalVideoOutSettings : ModuleSettings
    {
        /// <summary>
        /// True when the output is used.
        /// </summary>
        [DataMember]
        public bool Enable { get; set; }

        /// <summary>
        /// Index of the output of the unit.
        /// </summary>
        [DataMember]
        public int OutputIndex { get; set; }

        /// <summary>
        /// How the video mode of the output is chosen.
        /// </summary>
        [DataMember]
        public VideoOutModeOperation ModeOperation { get; set; }

        /// <summary>
        /// The video mode the output is forced to, or null.
        /// </summary>
        [DataMember]
        public VideoOutMode ForcedVideoOutMode { get; set; }

        /// <summary>
        /// How the pixel format of the output is chosen.
        /// </summary>
        [DataMember]
        public PixelFormatModeOperation PixelFormatModeOperation { get; set; }

        /// <summary>
        /// The part of the layout the output shows, or null for all of it.
        /// </summary>
        [DataMember]
        public RectangleDouble OrigLayoutRect { get; set; }

        /// <summary>
        /// How the output paces its frames; with <see cref="Decoder.LatencyMode.Fixed"/>, at
        /// <see cref="FixedLatency"/>.
        /// </summary>
        [DataMember]
        public LatencyMode LatencyMode { get; set; }

        /// <summary>
        /// The fixed latency, in milliseconds.
        /// </summary>
        [DataMember]
        public uint FixedLatency { get; set; }
    }
}
