using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A size in pixels.
    /// </summary>
    [DataContract, Serializable]
    public class Size
    {
        /// <summary>
        /// Width in pixels.
        /// </summary>
        [DataMember]
        public int Width { get; set; }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        [DataMember]
        public int Height { get; set; }
    }
}
