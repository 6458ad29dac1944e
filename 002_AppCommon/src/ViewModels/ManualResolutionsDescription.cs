/*
 * Describes a serializable set of manual encoding levels, grouped by aspect ratio into three lists
 * that start empty. Each level carries a frame size, a target bit rate and a frame decimation.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    [DataContract]
    public class ManualResolutionsDescription
    {
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public List<ManualLadderLevelItem> ItemsAspect4_3 { get; set; } = new List<ManualLadderLevelItem>();

        [DataMember]
        public List<ManualLadderLevelItem> ItemsAspect16_9 { get; set; } = new List<ManualLadderLevelItem>();
        [DataMember]
        public List<ManualLadderLevelItem> ItemsAspectCustom { get; set; } = new List<ManualLadderLevelItem>();
    }

    [DataContract]
    public class ManualLadderLevelItem
    {
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public Size VideoFrameSize { get; set; }
        [DataMember]
        public double VideoTargetBitRate { get; set; }
        [DataMember]
        public FpsDecimation FpsDecimation { get; set; }

        /// <summary>
        /// This flag has no DataMember, so data-contract serialization leaves it out and it is
        /// false after deserialization.
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
