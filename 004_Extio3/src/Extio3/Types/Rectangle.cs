using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A rectangle in pixels, given by its edges; <see cref="Right"/> and <see cref="Bottom"/> are
    /// exclusive, so the width is Right - Left.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A rectangle in pixels, given by its edges.")]
    public class Rectangle
    {
        /// <summary>Left edge.</summary>
        [DataMember]
        [ApiMember(Name = nameof(Left), Description = "Left edge.", IsRequired = true)]
        public int Left { get; set; }

        /// <summary>Top edge.</summary>
        [DataMember]
        [ApiMember(Name = nameof(Top), Description = "Top edge.", IsRequired = true)]
        public int Top { get; set; }

        /// <summary>Right edge, exclusive.</summary>
        [DataMember]
        [ApiMember(Name = nameof(Right), Description = "Right edge, exclusive.", IsRequired = true)]
        public int Right { get; set; }

        /// <summary>Bottom edge, exclusive.</summary>
        [DataMember]
        [ApiMember(Name = nameof(Bottom), Description = "Bottom edge, exclusive.", IsRequired = true)]
        public int Bottom { get; set; }

        /// <summary>
        /// Width and height of the rectangle.
        /// </summary>
        /// <returns>Right - Left by Bottom - Top.</returns>
        public System.Drawing.Size GetSize()
        {
            return new System.Drawing.Size(Right - Left, Bottom - Top);
        }
    }
}
