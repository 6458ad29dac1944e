using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// State of the decoder pipeline's outputs.
    /// </summary>
    [DataContract, Serializable]
    public class PipelineInformation
    {
        /// <summary>
        /// One entry per physical output.
        /// </summary>
        [DataMember]
        public OutputInformation[] OutputsInformation { get; set; }
    }
}
