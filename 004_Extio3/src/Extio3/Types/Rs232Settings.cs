using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Settings of the RS-232 port of a receiver: whether it is used, its line settings and the
    /// outputs whose transmitter gets its data. Two instances are equal when all their values are.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Settings of the RS-232 port of a receiver.")]
    public class Rs232Settings : IDeepCloneable, IEquatable<Rs232Settings>
    {
        /// <summary>
        /// Indicates whether the port is used.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsEnabled), Description = "Indicates whether the port is used.", IsRequired = true)]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Speed of the line, in bits per second.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(BaudRate), Description = "Speed of the line, in bits per second.", IsRequired = true)]
        public int BaudRate { get; set; }

        /// <summary>
        /// Number of data bits per character.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DataBits), Description = "Number of data bits per character.", IsRequired = true)]
        public int DataBits { get; set; }

        /// <summary>
        /// Parity check of the line.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Parity), Description = "Parity check of the line.", IsRequired = true)]
        public RS232ParityCheck Parity { get; set; }

        /// <summary>
        /// Number of stop bits per character.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(StopBits), Description = "Number of stop bits per character.", IsRequired = true)]
        public int StopBits { get; set; }

        /// <summary>
        /// Flow control of the line.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FlowControl), Description = "Flow control of the line.", IsRequired = false)]
        public FlowControl FlowControl { get; set; }

        /// <summary>
        /// Outputs whose transmitter gets the data of the port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RS232Destination), Description = "Outputs whose transmitter gets the data of the port.", IsRequired = true)]
        public RxRS232Destination RS232Destination { get; set; }

        /// <summary>
        /// Indicates whether the other instance has the same values.
        /// </summary>
        public bool Equals(Rs232Settings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return IsEnabled == other.IsEnabled
                   && BaudRate == other.BaudRate
                   && DataBits == other.DataBits
                   && Parity == other.Parity
                   && StopBits == other.StopBits
                   && FlowControl == other.FlowControl
                   && RS232Destination == other.RS232Destination;
        }

        /// <summary>
        /// Indicates whether the object is an Rs232Settings with the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as Rs232Settings);
        }

        /// <summary>
        /// Hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = IsEnabled ? 1 : 0;
                hash = (hash * 397) ^ BaudRate;
                hash = (hash * 397) ^ DataBits;
                hash = (hash * 397) ^ (int)Parity;
                hash = (hash * 397) ^ StopBits;
                hash = (hash * 397) ^ (int)FlowControl;
                return (hash * 397) ^ (int)RS232Destination;
            }
        }

        /// <summary>
        /// Value equality, see <see cref="Equals(Rs232Settings)"/>.
        /// </summary>
        public static bool operator ==(Rs232Settings left, Rs232Settings right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        /// <summary>
        /// Value inequality, see <see cref="Equals(Rs232Settings)"/>.
        /// </summary>
        public static bool operator !=(Rs232Settings left, Rs232Settings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new Rs232Settings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new Rs232Settings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, an Rs232Settings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is Rs232Settings target)
            {
                target.IsEnabled = IsEnabled;
                target.BaudRate = BaudRate;
                target.DataBits = DataBits;
                target.Parity = Parity;
                target.StopBits = StopBits;
                target.FlowControl = FlowControl;
                target.RS232Destination = RS232Destination;
            }
            return obj;
        }
    }
}
