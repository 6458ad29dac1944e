using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A rectangle given by its edges as fractions (0 to 1) of the area it lies in.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A rectangle given by its edges as fractions of its area.")]
    public class RectangleFloat
    {
        /// <summary>
        /// Left edge.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Left), Description = "Left edge.", IsRequired = true)]
        public float Left { get; set; }

        /// <summary>
        /// Top edge.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Top), Description = "Top edge.", IsRequired = true)]
        public float Top { get; set; }

        /// <summary>
        /// Right edge.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Right), Description = "Right edge.", IsRequired = true)]
        public float Right { get; set; }

        /// <summary>
        /// Bottom edge.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Bottom), Description = "Bottom edge.", IsRequired = true)]
        public float Bottom { get; set; }

        /// <summary>
        /// Returns the width and height of the rectangle.
        /// </summary>
        /// <returns>The size.</returns>
        public System.Drawing.SizeF GetSize()
        {
            return new System.Drawing.SizeF(Right - Left, Bottom - Top);
        }
    }
}
