using System;
using System.Globalization;

namespace KVMClient
{
    /// <summary>
    /// An IPv4 address held as a 32-bit integer in network order: "10.0.0.1" is 0x0A000001.
    /// Addresses from 128.0.0.0 upwards are negative as an <see cref="int"/>; compare them as
    /// <see cref="uint"/> to order them.
    /// </summary>
    public class IPV4Address : IEquatable<IPV4Address>
    {
        #region Public Constructors

        /// <summary>
        /// Creates an address from its integer value. 0 = 0.0.0.0, -1 (0xFFFFFFFF) = 255.255.255.255.
        /// </summary>
        public IPV4Address(int integerValue)
        {
            IntegerValue = integerValue;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets the address as an integer in network order.
        /// </summary>
        public int IntegerValue { get; private set; }

        /// <summary>
        /// Gets or sets the first byte: 10 in "10.1.2.3".
        /// </summary>
        public byte OctetA
        {
            get => GetOctet(24);
            set => SetOctet(24, value);
        }

        /// <summary>
        /// Gets or sets the second byte: 1 in "10.1.2.3".
        /// </summary>
        public byte OctetB
        {
            get => GetOctet(16);
            set => SetOctet(16, value);
        }

        /// <summary>
        /// Gets or sets the third byte: 2 in "10.1.2.3".
        /// </summary>
        public byte OctetC
        {
            get => GetOctet(8);
            set => SetOctet(8, value);
        }

        /// <summary>
        /// Gets or sets the last byte: 3 in "10.1.2.3".
        /// </summary>
        public byte OctetD
        {
            get => GetOctet(0);
            set => SetOctet(0, value);
        }

        #endregion Public Properties

        #region Public Operators

        public static bool operator ==(IPV4Address left, IPV4Address right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.IntegerValue == right.IntegerValue;
        }

        public static bool operator !=(IPV4Address left, IPV4Address right)
        {
            return !(left == right);
        }

        #endregion Public Operators

        #region Public Static Methods

        /// <summary>
        /// Parses a dotted-quad address ("a.b.c.d", each part 0-255, surrounding white space
        /// allowed).
        /// </summary>
        /// <param name="s">The text to parse.</param>
        /// <param name="address">The address if the text is valid, null otherwise.</param>
        /// <returns>True if the text is a valid IPv4 address.</returns>
        public static bool TryParse(string s, out IPV4Address address)
        {
            if (TryParse(s, out int value))
            {
                address = new IPV4Address(value);
                return true;
            }

            address = null;
            return false;
        }

        /// <summary>
        /// Parses a dotted-quad address ("a.b.c.d", each part 0-255) into its integer value, e.g.
        /// "255.255.255.0" gives 0xFFFFFF00.
        /// </summary>
        /// <param name="s">The text to parse.</param>
        /// <param name="value">The integer value if the text is valid, 0 otherwise.</param>
        /// <returns>True if the text is a valid IPv4 address.</returns>
        public static bool TryParse(string s, out int value)
        {
            value = 0;

            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            var parts = s.Trim().Split('.');
            if (parts.Length != 4)
            {
                return false;
            }

            uint result = 0;
            foreach (var part in parts)
            {
                // NumberStyles.None rejects signs, white space and hex inside the parts.
                if (part.Length == 0 || part.Length > 3 ||
                    !byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out byte octet))
                {
                    return false;
                }

                result = (result << 8) | octet;
            }

            value = unchecked((int)result);
            return true;
        }

        /// <summary>
        /// Formats an integer address value as "a.b.c.d".
        /// </summary>
        public static string ToStringAddress(int integerValue)
        {
            uint value = unchecked((uint)integerValue);
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}.{1}.{2}.{3}",
                (value >> 24) & 0xFF,
                (value >> 16) & 0xFF,
                (value >> 8) & 0xFF,
                value & 0xFF);
        }

        /// <summary>
        /// Creates the host mask for a network of <paramref name="networkBitCount"/> bits, e.g. 24
        /// gives 0x000000FF. Values outside 0-32 are clamped.
        /// </summary>
        public static int CreateHostMask(int networkBitCount)
        {
            int hostBitCount = 32 - Math.Max(0, Math.Min(32, networkBitCount));
            return hostBitCount == 32 ? -1 : unchecked((int)((1u << hostBitCount) - 1));
        }

        /// <summary>
        /// Gets the number of host bits in a host mask, i.e. the number of bits set.
        /// </summary>
        public static int GetHostMaskBitCount(int hostMask)
        {
            uint value = unchecked((uint)hostMask);
            int count = 0;
            while (value != 0)
            {
                count += (int)(value & 1);
                value >>= 1;
            }

            return count;
        }

        #endregion Public Static Methods

        #region Public Methods

        /// <summary>
        /// Determines whether this address and <paramref name="other"/> are in the same subnet
        /// under the network mask <paramref name="netMask"/> (e.g. 255.255.255.0).
        /// </summary>
        public bool IsInSameSubnet(IPV4Address other, IPV4Address netMask)
        {
            if (other is null || netMask is null)
            {
                return false;
            }

            return (IntegerValue & netMask.IntegerValue) == (other.IntegerValue & netMask.IntegerValue);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as IPV4Address);
        }

        /// <inheritdoc/>
        public bool Equals(IPV4Address other)
        {
            return !(other is null) && IntegerValue == other.IntegerValue;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return IntegerValue;
        }

        /// <summary>
        /// Gets the address as "a.b.c.d".
        /// </summary>
        public override string ToString()
        {
            return ToStringAddress(IntegerValue);
        }

        #endregion Public Methods

        #region Private Methods

        private byte GetOctet(int shift)
        {
            return (byte)((unchecked((uint)IntegerValue) >> shift) & 0xFF);
        }

        private void SetOctet(int shift, byte value)
        {
            uint current = unchecked((uint)IntegerValue) & ~(0xFFu << shift);
            IntegerValue = unchecked((int)(current | ((uint)value << shift)));
        }

        #endregion Private Methods
    }
}
