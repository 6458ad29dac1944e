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

        /// <summary>
        /// The size in pixels <paramref name="size"/> as real numbers.
        /// </summary>
        public static explicit operator SizeDouble(Size size)
        {
            return size == null ? null : new SizeDouble { Width = size.Width, Height = size.Height };
        }
    }
}
