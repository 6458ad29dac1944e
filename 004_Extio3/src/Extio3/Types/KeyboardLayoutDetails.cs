using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A keyboard layout a receiver can use to interpret its keyboard.
    /// Two instances are equal when their codes are.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A keyboard layout.")]
    public class KeyboardLayoutDetails : IDeepCloneable, IEquatable<KeyboardLayoutDetails>
    {
        /// <summary>
        /// Identifier of the layout, such as "us".
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Code), Description = "Identifier of the layout, such as \"us\".", IsRequired = true)]
        public string Code { get; set; }

        /// <summary>
        /// Name shown to the user.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Name), Description = "Name shown to the user.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Indicates whether the other instance has the same code (case-insensitive).
        /// </summary>
        public bool Equals(KeyboardLayoutDetails other)
        {
            return other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Indicates whether the object is a KeyboardLayoutDetails with the same code.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as KeyboardLayoutDetails);
        }

        /// <summary>
        /// Hash of the code, consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Code == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Code);
        }

        /// <summary>
        /// Returns the name, or the code when there is no name.
        /// </summary>
        public override string ToString()
        {
            return Name ?? Code ?? string.Empty;
        }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new KeyboardLayoutDetails instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new KeyboardLayoutDetails());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a KeyboardLayoutDetails; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is KeyboardLayoutDetails target)
            {
                target.Code = Code;
                target.Name = Name;
            }
            return obj;
        }
    }
}
