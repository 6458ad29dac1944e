using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of a video source of an audio/video processor.
    /// </summary>
    [DataContract, Serializable]
    public class VideoProcessorSourceSettings : ModuleSettings
    {
        /// <summary>
        /// Where the source is placed in the picture of the processor.
        /// </summary>
        [DataMember]
        public Rectangle DestinationRegion { get; set; }

        /// <summary>
        /// The part of <see cref="DestinationRegion"/> that is shown, or null for all of it.
        /// </summary>
        [DataMember]
        public Rectangle DestinationClippingRegion { get; set; }

        /// <summary>
        /// How the source is scaled to its region.
        /// </summary>
        [DataMember]
        public ScalingType ScalingType { get; set; }

        /// <summary>
        /// The source keeps one frame in this many.
        /// </summary>
        [DataMember]
        public int FrameRateDivider { get; set; } = 1;

        /// <summary>
        /// How <see cref="FrameRateDivider"/> is chosen.
        /// </summary>
        [DataMember]
        public FrameRateDividerMode FrameRateDividerMode { get; set; }

        /// <summary>
        /// Opacity of the source, in percent.
        /// </summary>
        [DataMember]
        public int SourceOpacity { get; set; }

        /// <summary>
        /// Rotation of the source.
        /// </summary>
        [DataMember]
        public Pivot Pivot { get; set; }

        /// <summary>
        /// Mirroring of the source.
        /// </summary>
        [DataMember]
        public Flip Flip { get; set; }

        /// <summary>
        /// Order of the source among the sources of the processor; higher is in front.
        /// </summary>
        [DataMember]
        public int ZOrder { get; set; }

        /// <summary>
        /// Sources of the same group are synchronized; null or 0 for none.
        /// </summary>
        [DataMember]
        public int? SynchronizationGroupID { get; set; }

        /// <summary>
        /// Brightness, contrast, hue and saturation of the source.
        /// </summary>
        [DataMember]
        public ProcAmps ProcAmps { get; set; } = new ProcAmps();
    }
}
