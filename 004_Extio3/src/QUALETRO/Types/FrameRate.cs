using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A frame rate, as a fraction of frames per second.
    /// </summary>
    [DataContract, Serializable]
    public class FrameRate
    {
        /// <summary>
        /// Frames counted in <see cref="Denominator"/> seconds.
        /// </summary>
        [DataMember]
        public int Numerator { get; set; }

        /// <summary>
        /// Seconds in which <see cref="Numerator"/> frames are shown.
        /// </summary>
        [DataMember]
        public int Denominator { get; set; }

        /// <summary>
        /// The frame rate in frames per second; 0 when the denominator is 0.
        /// </summary>
        public double AsDouble()
        {
            return Denominator == 0 ? 0 : (double)Numerator / Denominator;
        }
    }
}
