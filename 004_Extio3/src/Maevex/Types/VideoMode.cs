using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Video mode of an input or output: its resolution and frame rate.
    /// </summary>
    [DataContract, Serializable]
    public class VideoMode
    {
        [DataMember]
        public Size FrameSize { get; set; }
    }
}
