using System;
using System.Net;
using System.Net.Sockets;

namespace KVMClient
{
    /// <summary>
    /// An IPv6 address, such as "fe80::1" or "2001:db8::10". Two instances are equal when they
    /// denote the same address, whatever the way it was written.
    /// </summary>
    public class IPV6Address : IEquatable<IPV6Address>
    {
        #region Private Fields

        private readonly IPAddress address;

        #endregion Private Fields

        #region Private Constructors

        private IPV6Address(IPAddress address)
        {
            this.address = address;
        }

        #endregion Private Constructors

        #region Public Static Methods

        /// <summary>
        /// Parses an IPv6 address in any of its text forms (compressed "::", embedded IPv4, scope
        /// id "%n"; surrounding white space and square brackets allowed). IPv4 addresses are
        /// rejected.
        /// </summary>
        /// <param name="s">The text to parse.</param>
        /// <param name="address">The address if the text is valid, null otherwise.</param>
        /// <returns>True if the text is a valid IPv6 address.</returns>
        public static bool TryParse(string s, out IPV6Address address)
        {
            address = null;

            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            string text = s.Trim();
            if (text.StartsWith("[", StringComparison.Ordinal) && text.EndsWith("]", StringComparison.Ordinal))
            {
                text = text.Substring(1, text.Length - 2);
            }

            // IPAddress.TryParse accepts IPv4 forms as well (even "1" or "1.2"); a colon is
            // required so that only IPv6 text is taken.
            if (text.IndexOf(':') < 0 ||
                !IPAddress.TryParse(text, out IPAddress parsed) ||
                parsed.AddressFamily != AddressFamily.InterNetworkV6)
            {
                return false;
            }

            address = new IPV6Address(parsed);
            return true;
        }

        #endregion Public Static Methods

        #region Public Methods

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as IPV6Address);
        }

        /// <inheritdoc/>
        public bool Equals(IPV6Address other)
        {
            return !(other is null) && address.Equals(other.address);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return address.GetHashCode();
        }

        /// <summary>
        /// Gets the address in its compressed form, e.g. "2001:db8::10".
        /// </summary>
        public override string ToString()
        {
            return address.ToString();
        }

        #endregion Public Methods
    }
}
