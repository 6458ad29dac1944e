using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Rate control of an encoder: frame skipping, filling bits and the quantizer limits per frame
    /// type.
    /// </summary>
    [DataContract, Serializable]
    public class RateControlData
    {
        [DataMember]
        public bool AllowFrameSkipping { get; set; }

        [DataMember]
        public bool AllowFillingBits { get; set; }

        [DataMember]
        public int QPMinI { get; set; }

        [DataMember]
        public int QPMaxI { get; set; }

        [DataMember]
        public int QPMinP { get; set; }

        [DataMember]
        public int QPMaxP { get; set; }

        [DataMember]
        public int QPMinB { get; set; }

        [DataMember]
        public int QPMaxB { get; set; }
    }
}
