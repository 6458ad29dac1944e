using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Information of a decoder: what it is, its versions, its outputs and the streams it knows.
    /// </summary>
    [DataContract, Serializable]
    public class DecoderInformation
    {
        /// <summary>
        /// Information that does not change while the decoder runs.
        /// </summary>
        [DataMember]
        public StaticInformation StaticInformation { get; set; }

        /// <summary>
        /// Versions of the software parts of the decoder.
        /// </summary>
        [DataMember]
        public InformationVersions VersionsInformation { get; set; }

        /// <summary>
        /// State of the outputs of the decoder pipeline.
        /// </summary>
        [DataMember]
        public PipelineInformation PipelineInformation { get; set; }

        /// <summary>
        /// Streams the decoder plays and the ones it discovered.
        /// </summary>
        [DataMember]
        public StreamsInformation StreamsInformation { get; set; }

        /// <summary>
        /// Information that holds for any unit of this kind.
        /// </summary>
        [DataMember]
        public GenericInformation GenericInformation { get; set; }
    }
}
