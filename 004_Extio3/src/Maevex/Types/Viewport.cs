using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// A rectangle of a decoded stream, by its edges in pixels.
    /// </summary>
    [DataContract, Serializable]
    public class Viewport
    {
        [DataMember]
        public int Left { get; set; }

        [DataMember]
        public int Top { get; set; }

        [DataMember]
        public int Right { get; set; }

        [DataMember]
        public int Bottom { get; set; }
    }
}
