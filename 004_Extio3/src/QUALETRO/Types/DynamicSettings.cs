using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of a unit that apply at once, without restarting its pipeline.
    /// </summary>
    [DataContract, Serializable]
    public class DynamicSettings
    {
        /// <summary>
        /// Settings of the audio inputs.
        /// </summary>
        [DataMember]
        public List<AudioPortSettings> InputsSettings { get; set; }

        /// <summary>
        /// Settings of the audio outputs.
        /// </summary>
        [DataMember]
        public List<AudioPortSettings> OutputsSettings { get; set; }
    }
}
