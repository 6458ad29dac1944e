using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A language the on-screen display of a receiver can use.
    /// Two instances are equal when their codes are.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A language of the on-screen display.")]
    public class LocaleDetails : IDeepCloneable, IEquatable<LocaleDetails>
    {
        /// <summary>
        /// The language used when none is chosen: US English. A new instance is returned each
        /// time; compare with Equals.
        /// </summary>
        public static LocaleDetails DefaultLocale
        {
            get { return new LocaleDetails { Code = "en-US", Name = "English (United States)" }; }
        }

        /// <summary>
        /// Culture name of the language, such as "en-US".
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Code), Description = "Culture name of the language, such as \"en-US\".", IsRequired = true)]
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
        public bool Equals(LocaleDetails other)
        {
            return other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Indicates whether the object is a LocaleDetails with the same code.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as LocaleDetails);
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
        /// <returns>A new LocaleDetails instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new LocaleDetails());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a LocaleDetails; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is LocaleDetails target)
            {
                target.Code = Code;
                target.Name = Name;
            }
            return obj;
        }
    }
}
