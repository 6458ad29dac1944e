using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A rectangle in relative coordinates, given by its edges. Rectangles are values: two are
    /// equal (also with == and !=) when their edges are.
    /// </summary>
    [DataContract, Serializable]
    public class RectangleDouble : IEquatable<RectangleDouble>
    {
        /// <summary>
        /// The whole area: from (0, 0) to (1, 1). Each read gives a new rectangle.
        /// </summary>
        public static RectangleDouble Default
        {
            get { return new RectangleDouble { Left = 0, Top = 0, Right = 1, Bottom = 1 }; }
        }

        /// <summary>
        /// Left edge.
        /// </summary>
        [DataMember]
        public double Left { get; set; }

        /// <summary>
        /// Top edge.
        /// </summary>
        [DataMember]
        public double Top { get; set; }

        /// <summary>
        /// Right edge.
        /// </summary>
        [DataMember]
        public double Right { get; set; }

        /// <summary>
        /// Bottom edge.
        /// </summary>
        [DataMember]
        public double Bottom { get; set; }

        /// <summary>
        /// Width: from the left edge to the right edge.
        /// </summary>
        public double Width
        {
            get { return Right - Left; }
        }

        /// <summary>
        /// Height: from the top edge to the bottom edge.
        /// </summary>
        public double Height
        {
            get { return Bottom - Top; }
        }

        /// <summary>
        /// Width and height of the rectangle.
        /// </summary>
        public SizeDouble Size
        {
            get { return new SizeDouble { Width = Width, Height = Height }; }
        }

        /// <inheritdoc/>
        public bool Equals(RectangleDouble other)
        {
            return other != null && Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as RectangleDouble);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return Left.GetHashCode() ^ (Top.GetHashCode() * 7) ^ (Right.GetHashCode() * 13) ^ (Bottom.GetHashCode() * 17);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"({Left}, {Top}) - ({Right}, {Bottom})";
        }

        public static bool operator ==(RectangleDouble first, RectangleDouble second)
        {
            return ReferenceEquals(first, second) || (!ReferenceEquals(first, null) && first.Equals(second));
        }

        public static bool operator !=(RectangleDouble first, RectangleDouble second)
        {
            return !(first == second);
        }
    }
}
