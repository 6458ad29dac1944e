using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A video mode an output supports, or an input carries.
    /// </summary>
    [DataContract, Serializable]
    public class VideoParameters
    {
        /// <summary>
        /// The video mode.
        /// </summary>
        [DataMember]
        public VideoMode Mode { get; set; }
    }
}
