using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The video outputs of an encoder.
    /// </summary>
    [DataContract, Serializable]
    public class EncoderVideoOutData
    {
        [DataMember]
        public HdmiSignalPath HdmiSignalPath { get; set; }

        [DataMember]
        public bool EnableVgaOut { get; set; }
    }
}
