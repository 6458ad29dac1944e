using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A rectangle in pixels, given by its edges. Rectangles are values: two are equal (also with
    /// == and !=) when their edges are.
    /// </summary>
    [DataContract, Serializable]
    public class Rectangle : Extio3.Types.IDeepCloneable, IEquatable<Rectangle>
    {
        /// <summary>
        /// The empty rectangle, with every edge at 0. Each read gives a new rectangle.
        /// </summary>
        public static Rectangle Empty
        {
            get { return new Rectangle(); }
        }

        /// <summary>
        /// Left edge, in pixels.
        /// </summary>
        [DataMember]
        public int Left { get; set; }

        /// <summary>
        /// Top edge, in pixels.
        /// </summary>
        [DataMember]
        public int Top { get; set; }

        /// <summary>
        /// Right edge, in pixels.
        /// </summary>
        [DataMember]
        public int Right { get; set; }

        /// <summary>
        /// Bottom edge, in pixels.
        /// </summary>
        [DataMember]
        public int Bottom { get; set; }

        /// <summary>
        /// Width and height of the rectangle.
        /// </summary>
        public Size GetSize()
        {
            return new Size { Width = Right - Left, Height = Bottom - Top };
        }

        /// <summary>
        /// Returns a copy of the rectangle.
        /// </summary>
        public object DeepClone()
        {
            return new Rectangle { Left = Left, Top = Top, Right = Right, Bottom = Bottom };
        }

        /// <inheritdoc/>
        public bool Equals(Rectangle other)
        {
            return !ReferenceEquals(other, null) && Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as Rectangle);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return Left ^ (Top << 8) ^ (Right << 16) ^ (Bottom << 24);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"({Left}, {Top}) - ({Right}, {Bottom})";
        }

        public static bool operator ==(Rectangle first, Rectangle second)
        {
            return ReferenceEquals(first, second) || (!ReferenceEquals(first, null) && first.Equals(second));
        }

        public static bool operator !=(Rectangle first, Rectangle second)
        {
            return !(first == second);
        }
    }
}
