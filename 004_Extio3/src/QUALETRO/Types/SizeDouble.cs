using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A size in relative units.
    /// </summary>
    [DataContract, Serializable]
    public class SizeDouble
    {
        /// <summary>
        /// Width.
        /// </summary>
        [DataMember]
        public double Width { get; set; }

        /// <summary>
        /// Height.
        /// </summary>
        [DataMember]
        public double Height { get; set; }
    }
}
