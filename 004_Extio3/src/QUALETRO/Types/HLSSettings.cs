using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an HLS streamer.
    /// </summary>
    [DataContract, Serializable]
    public class HLSSettings : StreamerSettings
    {
        /// <summary>
        /// Name of the master playlist.
        /// </summary>
        [DataMember]
        public string HlsMaster { get; set; }

        /// <summary>
        /// ID of the encoder whose stream is the first level of the ladder.
        /// </summary>
        [DataMember]
        public Guid MasterEncoderModuleID { get; set; }

        /// <summary>
        /// How many levels the ladder has at most.
        /// </summary>
        [DataMember]
        public int MaxLadderLevel { get; set; }

        /// <summary>
        /// True to let the unit work out the levels of the ladder.
        /// </summary>
        [DataMember]
        public bool UseAutoLadderConfiguration { get; set; }

        /// <summary>
        /// The level of the ladder this streamer sends.
        /// </summary>
        [DataMember]
        public HLSLadderLevelSettings LadderLevelSettings { get; set; } = new HLSLadderLevelSettings();
    }
}
