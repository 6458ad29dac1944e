using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// An IPv4 network a receiver scans for transmitters: an address and the number of bits of
    /// its network prefix, e.g. 192.168.1.0/24. Two instances are equal when they hold the same
    /// address text (white space ignored) and the same prefix length.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "An IPv4 network: an address and the length of its network prefix.")]
    public class IPV4Network : IEquatable<IPV4Network>
    {
        /// <summary>
        /// Creates an empty network, for deserialization.
        /// </summary>
        public IPV4Network()
        {
        }

        /// <summary>
        /// Creates a network.
        /// </summary>
        /// <param name="address">Address in the network, as "a.b.c.d".</param>
        /// <param name="maskBits">Number of bits of the network prefix (0 to 32).</param>
        public IPV4Network(string address, int maskBits)
        {
            Address = address?.Trim();
            MaskBits = maskBits;
        }

        /// <summary>
        /// Address in the network, as "a.b.c.d".
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Address), Description = "Address in the network, as \"a.b.c.d\".", IsRequired = true)]
        public string Address { get; set; }

        /// <summary>
        /// Number of bits of the network prefix (0 to 32).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MaskBits), Description = "Number of bits of the network prefix (0 to 32).", IsRequired = true)]
        public int MaskBits { get; set; }

        /// <summary>
        /// Indicates whether the other network has the same address and prefix length.
        /// </summary>
        public bool Equals(IPV4Network other)
        {
            return !ReferenceEquals(other, null)
                   && string.Equals(Address?.Trim(), other.Address?.Trim(), StringComparison.Ordinal)
                   && MaskBits == other.MaskBits;
        }

        /// <summary>
        /// Indicates whether the object is a network with the same address and prefix length.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as IPV4Network);
        }

        /// <summary>
        /// Hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                string address = Address?.Trim();
                return ((address == null ? 0 : StringComparer.Ordinal.GetHashCode(address)) * 397) ^ MaskBits;
            }
        }

        /// <summary>
        /// Returns the network as "a.b.c.d/bits".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Address, MaskBits);
        }
    }
}
