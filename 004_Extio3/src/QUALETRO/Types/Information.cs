using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Information about an encoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class Information : IPipelineInformation
    {
        /// <summary>
        /// The components the unit has.
        /// </summary>
        [DataMember]
        public UnitComponents Components { get; set; }

        /// <summary>
        /// True when the audio of the unit is turned off.
        /// </summary>
        [DataMember]
        public bool IsAudioDisabled { get; set; }

        /// <summary>
        /// Number of video inputs of the unit.
        /// </summary>
        [DataMember]
        public int InputCount { get; set; }

        /// <summary>
        /// State of the inputs, by input index.
        /// </summary>
        [DataMember]
        public InputInformation[] InputsInformation { get; set; }

        /// <summary>
        /// State of the audio outputs.
        /// </summary>
        [DataMember]
        public OutputInformation[] OutputsInformation { get; set; }

        /// <summary>
        /// State of the recorders, by recorder module ID.
        /// </summary>
        [DataMember]
        public Dictionary<Guid, RecorderInformation> RecordersInformation { get; set; }

        /// <summary>
        /// State of the streams, by stream ID.
        /// </summary>
        [DataMember]
        public Dictionary<Guid, StreamInformation> StreamsInformation { get; set; }
    }
}
