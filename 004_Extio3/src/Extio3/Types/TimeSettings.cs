using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Time settings of a unit: synchronization with an NTP server and time zone. Two instances
    /// are equal when all their values are.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Time settings of a unit: NTP synchronization and time zone.")]
    public class TimeSettings : IDeepCloneable, IEquatable<TimeSettings>
    {
        /// <summary>
        /// Indicates whether the unit sets its clock from an NTP server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsNTPEnabled), Description = "Indicates whether the unit sets its clock from an NTP server.", IsRequired = true)]
        public bool IsNTPEnabled { get; set; }

        /// <summary>
        /// Address or host name of the NTP server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(NTPServerAddress), Description = "Address or host name of the NTP server.", IsRequired = false)]
        public string NTPServerAddress { get; set; }

        /// <summary>
        /// Time zone of the unit, as an IANA name such as "Europe/Paris".
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TimeZone), Description = "Time zone of the unit, as an IANA name such as \"Europe/Paris\".", IsRequired = false)]
        public string TimeZone { get; set; }

        /// <summary>
        /// Indicates whether the other instance has the same values (a null text equals an empty one).
        /// </summary>
        public bool Equals(TimeSettings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return IsNTPEnabled == other.IsNTPEnabled
                   && string.Equals(NTPServerAddress ?? string.Empty, other.NTPServerAddress ?? string.Empty, StringComparison.Ordinal)
                   && string.Equals(TimeZone ?? string.Empty, other.TimeZone ?? string.Empty, StringComparison.Ordinal);
        }

        /// <summary>
        /// Indicates whether the object is a TimeSettings with the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as TimeSettings);
        }

        /// <summary>
        /// Hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = IsNTPEnabled ? 1 : 0;
                hash = (hash * 397) ^ StringComparer.Ordinal.GetHashCode(NTPServerAddress ?? string.Empty);
                return (hash * 397) ^ StringComparer.Ordinal.GetHashCode(TimeZone ?? string.Empty);
            }
        }

        /// <summary>
        /// Value equality, see <see cref="Equals(TimeSettings)"/>.
        /// </summary>
        public static bool operator ==(TimeSettings left, TimeSettings right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        /// <summary>
        /// Value inequality, see <see cref="Equals(TimeSettings)"/>.
        /// </summary>
        public static bool operator !=(TimeSettings left, TimeSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new TimeSettings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new TimeSettings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a TimeSettings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is TimeSettings target)
            {
                target.IsNTPEnabled = IsNTPEnabled;
                target.NTPServerAddress = NTPServerAddress;
                target.TimeZone = TimeZone;
            }
            return obj;
        }
    }
}
