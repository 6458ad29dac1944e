using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Information read from an encoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class EncoderInfoData
    {
        [DataMember]
        public EncoderState State { get; set; }

        /// <summary>
        /// A signal is present on the HDMI input.
        /// </summary>
        [DataMember]
        public bool HdmiInVideoPresent { get; set; }

        /// <summary>
        /// Video mode of the HDMI input.
        /// </summary>
        [DataMember]
        public VideoMode HdmiInVideoMode { get; set; }

        /// <summary>
        /// A scheduled (delayed) recording is running.
        /// </summary>
        [DataMember]
        public bool DelayedRecordingInProgress { get; set; }
    }
}
