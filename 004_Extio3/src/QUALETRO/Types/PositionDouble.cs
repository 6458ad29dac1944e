using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A position in real coordinates.
    /// </summary>
    [DataContract, Serializable]
    public class PositionDouble
    {
        /// <summary>
        /// Horizontal coordinate.
        /// </summary>
        [DataMember]
        public double X { get; set; }

        /// <summary>
        /// Vertical coordinate.
        /// </summary>
        [DataMember]
        public double Y { get; set; }
    }
}
