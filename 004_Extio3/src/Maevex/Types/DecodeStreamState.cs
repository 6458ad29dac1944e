using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// State of a decoded stream.
    /// </summary>
    [DataContract, Serializable]
    public class DecodeStreamState
    {
        [DataMember]
        public DecoderState State { get; set; }
    }
}
