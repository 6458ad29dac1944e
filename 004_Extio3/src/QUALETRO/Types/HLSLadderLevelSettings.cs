using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// One level of an HLS ladder.
    /// </summary>
    [DataContract, Serializable]
    public class HLSLadderLevelSettings : Extio3.Types.IDeepCloneable
    {
        /// <summary>
        /// Index of the level in the ladder, from 0.
        /// </summary>
        [DataMember]
        public int LadderIndex { get; set; }

        /// <summary>
        /// How many levels the ladder has.
        /// </summary>
        [DataMember]
        public int LadderCount { get; set; }

        /// <summary>
        /// Frame size of the level.
        /// </summary>
        [DataMember]
        public Size LadderVideoSize { get; set; }

        /// <summary>
        /// Video bit rate of the level, in bits per second.
        /// </summary>
        [DataMember]
        public int VideoBitRate { get; set; }

        /// <summary>
        /// The level keeps one frame in this many.
        /// </summary>
        [DataMember]
        public int FrameRateDivider { get; set; }

        /// <summary>
        /// Returns a copy of the level settings.
        /// </summary>
        public object DeepClone()
        {
            return DataContractValue.Clone(this);
        }

        /// <summary>
        /// True when the level is sent.
        /// </summary>
        [DataMember]
        public bool IsEnabled { get; set; }
    }
}
