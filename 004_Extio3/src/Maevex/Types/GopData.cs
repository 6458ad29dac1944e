using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Group of pictures of an encoder: frames between I-frames and between P-frames.
    /// </summary>
    [DataContract, Serializable]
    public class GopData
    {
        [DataMember]
        public int IFrameInterval { get; set; }

        [DataMember]
        public int PFrameInterval { get; set; }
    }
}
