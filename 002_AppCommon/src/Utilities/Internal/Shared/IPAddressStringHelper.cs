using System;
using System.Net;
using System.Net.Sockets;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// Tests on IP addresses written as text. Only the plain dotted IPv4 form and the standard
    /// IPv6 forms are accepted, so "10.1" or "0x0a000001" are not taken for IPv4 addresses.
    /// </summary>
    public static class IPAddressStringHelper
    {
        /// <summary>
        /// True for a dotted IPv4 address that a single host can have: not 0.0.0.0, not multicast
        /// (224.0.0.0/4), not the 240.0.0.0/4 range and not the broadcast address.
        /// </summary>
        public static bool IsIPv4UnicastAddress(this string address)
        {
            if (!TryParseIPv4(address, out var ip))
            {
                return false;
            }

            var bytes = ip.GetAddressBytes();
            if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 0)
            {
                return false;
            }

            return bytes[0] < 224;
        }

        /// <summary>
        /// True for an IPv6 address that a single host can have: not the unspecified address (::)
        /// and not multicast (ff00::/8). A zone index ("%12") is allowed.
        /// </summary>
        public static bool IsIPv6UnicastAddress(this string address)
        {
            if (!TryParseIPv6(address, out var ip))
            {
                return false;
            }

            return !ip.Equals(IPAddress.IPv6Any) && !ip.IsIPv6Multicast;
        }

        /// <summary>
        /// True for a dotted IPv4 multicast address (224.0.0.0/4).
        /// </summary>
        public static bool IsIPv4MulticastAddress(this string address)
        {
            return IsMulticastIPAddress(address, false);
        }

        /// <summary>
        /// True for an IPv6 multicast address (ff00::/8).
        /// </summary>
        public static bool IsIPv6MulticastAddress(this string address)
        {
            return IsMulticastIPAddress(address, true);
        }

        /// <summary>
        /// True for an IPv6 link-local address (fe80::/10).
        /// </summary>
        public static bool IsIPv6LinkLocalAddress(string address)
        {
            return TryParseIPv6(address, out var ip) && ip.IsIPv6LinkLocal;
        }

        /// <summary>
        /// True when <paramref name="address"/> is a multicast address of the family asked for:
        /// ff00::/8 for IPv6, 224.0.0.0/4 for dotted IPv4.
        /// </summary>
        public static bool IsMulticastIPAddress(string address, bool isIPv6)
        {
            if (isIPv6)
            {
                return TryParseIPv6(address, out var ip6) && ip6.IsIPv6Multicast;
            }

            if (!TryParseIPv4(address, out var ip4))
            {
                return false;
            }

            var first = ip4.GetAddressBytes()[0];
            return first >= 224 && first <= 239;
        }

        /// <summary>
        /// Fills <paramref name="bytes"/> (the eight 16-bit groups) with the IPv6 address written in
        /// <paramref name="address"/>.
        /// </summary>
        /// <returns>False, leaving <paramref name="bytes"/> unchanged, if the text is no IPv6 address.</returns>
        public static bool TryGetIPv6AddressBytes(string address, ushort[] bytes)
        {
            if (bytes == null || bytes.Length < 8 || !TryParseIPv6(address, out var ip))
            {
                return false;
            }

            var addressBytes = ip.GetAddressBytes();
            for (var i = 0; i < 8; i++)
            {
                bytes[i] = (ushort)((addressBytes[2 * i] << 8) | addressBytes[2 * i + 1]);
            }
            return true;
        }

        /// <summary>
        /// The address in the form it takes as the host of a URL: an IPv6 address is put in
        /// brackets ("fe80::1" gives "[fe80::1]"); one already in brackets, an IPv4 address and a
        /// host name come back trimmed but otherwise as they are. Null stays null.
        /// </summary>
        public static string AddressAsHost(this string address)
        {
            if (address == null)
            {
                return null;
            }

            var text = address.Trim();
            if (text.StartsWith("[", StringComparison.Ordinal) || !TryParseIPv6(text, out _))
            {
                return text;
            }

            return "[" + text + "]";
        }

        private static bool TryParseIPv4(string address, out IPAddress ip)
        {
            ip = null;
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }

            var parts = address.Trim().Split('.');
            if (parts.Length != 4)
            {
                return false;
            }

            foreach (var part in parts)
            {
                if (part.Length == 0 || part.Length > 3 || !byte.TryParse(part, out _))
                {
                    return false;
                }

                foreach (var c in part)
                {
                    if (c < '0' || c > '9')
                    {
                        return false;
                    }
                }
            }

            return IPAddress.TryParse(address.Trim(), out ip) && ip.AddressFamily == AddressFamily.InterNetwork;
        }

        private static bool TryParseIPv6(string address, out IPAddress ip)
        {
            ip = null;
            if (string.IsNullOrWhiteSpace(address) || address.IndexOf(':') < 0)
            {
                return false;
            }

            var text = address.Trim().TrimStart('[').TrimEnd(']');
            return IPAddress.TryParse(text, out ip) && ip.AddressFamily == AddressFamily.InterNetworkV6;
        }
    }
}
