using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A color with its alpha, red, green and blue components. Two instances are equal when all
    /// four components are.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A color with its alpha, red, green and blue components.")]
    public class ArgbPixel : IDeepCloneable, IEquatable<ArgbPixel>
    {
        /// <summary>
        /// Opacity, from 0 (transparent) to 255 (opaque).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Alpha), Description = "Opacity, from 0 (transparent) to 255 (opaque).", IsRequired = true)]
        public byte Alpha { get; set; }

        /// <summary>
        /// Red component (0 to 255).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Red), Description = "Red component (0 to 255).", IsRequired = true)]
        public byte Red { get; set; }

        /// <summary>
        /// Green component (0 to 255).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Green), Description = "Green component (0 to 255).", IsRequired = true)]
        public byte Green { get; set; }

        /// <summary>
        /// Blue component (0 to 255).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Blue), Description = "Blue component (0 to 255).", IsRequired = true)]
        public byte Blue { get; set; }

        /// <summary>
        /// Indicates whether the other color has the same components.
        /// </summary>
        public bool Equals(ArgbPixel other)
        {
            return !ReferenceEquals(other, null)
                   && Alpha == other.Alpha
                   && Red == other.Red
                   && Green == other.Green
                   && Blue == other.Blue;
        }

        /// <summary>
        /// Indicates whether the object is a color with the same components.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ArgbPixel);
        }

        /// <summary>
        /// The components packed as 0xAARRGGBB.
        /// </summary>
        public override int GetHashCode()
        {
            return (Alpha << 24) | (Red << 16) | (Green << 8) | Blue;
        }

        /// <summary>
        /// Value equality, see <see cref="Equals(ArgbPixel)"/>.
        /// </summary>
        public static bool operator ==(ArgbPixel left, ArgbPixel right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        /// <summary>
        /// Value inequality, see <see cref="Equals(ArgbPixel)"/>.
        /// </summary>
        public static bool operator !=(ArgbPixel left, ArgbPixel right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns the color as "#AARRGGBB".
        /// </summary>
        public override string ToString()
        {
            return $"#{Alpha:X2}{Red:X2}{Green:X2}{Blue:X2}";
        }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new ArgbPixel instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new ArgbPixel());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, an ArgbPixel; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is ArgbPixel target)
            {
                target.Alpha = Alpha;
                target.Red = Red;
                target.Green = Green;
                target.Blue = Blue;
            }
            return obj;
        }
    }
}
