using System;


namespace AppCommon.Util
{
    /// <summary>
    /// Defines a class representing a stream from a Transmitter located on an external network
    /// </summary>
    public class StreamInfo : IEquatable<StreamInfo>
    {
        /// <summary>
        /// Gets or sets the unit Uuid of the transmitter that has the given Source Attached
        /// </summary>
        public string Uuid { get; set; }
        /// <summary>
        /// Gets or sets the Unit Name of the transmitter sending this stream
        /// </summary>
        public string FriendlyName { get; set; }
        /// <summary>
        /// Gets or sets the IP address where the stream should be received from
        /// </summary>
        public string IpAddress { get; set; }
        /// <summary>
        /// Gets or sets the IP port where the stream should be received from
        /// </summary>
        public int InputPort { get; set; }
        /// <summary>
        /// Indicates whether the left objects is equal to the right object, if the left object is null or not
        /// </summary>
        /// <param name="left">objects of type StreamInfo</param>
        /// <param name="right">objects of type StreamInfo</param>
        /// <returns>Returns a bool indicating if the left object is equal to the right object</returns>
        public static bool operator ==(StreamInfo left, StreamInfo right)
        {
            if (ReferenceEquals(left, right))
                return true;

            // The object casts keep this null test from re-entering the overloaded operator.
            if (((object)left == null) || ((object)right == null))
                return false;

            return left.Equals(right);
        }
        /// <summary>
        /// Indicates whether the left objects is not equal to the right object, if the left object is null or not
        /// </summary>
        /// <param name="left">objects of type StreamInfo</param>
        /// <param name="right">objects of type StreamInfo</param>
        /// <returns>Returns a bool indicating if the left object is not equal to the right object</returns>
        public static bool operator !=(StreamInfo left, StreamInfo right)
        {
            return !(left == right);
        }
        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object.</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as StreamInfo);
        }
        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="other">The Object to compare with the current Object.</param>
        /// <returns>true if the specified Object is equal to the current Object; otherwise, false.</returns>
        public bool Equals(StreamInfo other)
        {
            // A null argument, or one that failed the cast in Equals(object), compares unequal
            // here.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Derived types never equal a base StreamInfo, even with the same Uuid and port.
            if (this.GetType() != other.GetType())
                return false;

            // Only Uuid and InputPort define identity. Streams that differ only in FriendlyName or
            // IpAddress compare equal, so either can change without affecting set or dictionary
            // lookups.
            return ((this.Uuid == other.Uuid) && (this.InputPort == other.InputPort));
        }
        /// <summary>
        /// Gets the hash code of the object
        /// </summary>
        /// <returns>The hash code for the object</returns>
        public override int GetHashCode()
        {
            // The hash uses only Uuid and InputPort, matching Equals; adding a field to one
            // requires adding it to the other. A null Uuid contributes 0.
            int hash = this.Uuid == null ? 0 : this.Uuid.GetHashCode();

            // The Uuid hash is shifted left by 2 with its top bits ORed back in, then the port is
            // added. For example, Uuid hash 1 and port 5000 give 4 + 5000 = 5004.
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.InputPort.GetHashCode();

            return hash;
        }
    }
}
