using System;
using System.Collections.Generic;
using System.Linq;

namespace QUALETRO.Types.Extensions
{
    /// <summary>
    /// Resolves stream source addresses left to "automatic".
    /// </summary>
    public static class StreamSourceAddressAutomaticExtensions
    {
        /// <summary>
        /// The text a user types for an automatic address.
        /// </summary>
        public const string Automatic = "auto";

        /// <summary>
        /// Returns the address unchanged unless it is automatic (empty, "auto" or 0.0.0.0); an
        /// automatic address becomes the IP address of the unit's interface <paramref name="lanId"/>,
        /// else the host of the first of the unit's URIs, else it stays as given.
        /// </summary>
        /// <param name="address">The address of the stream source.</param>
        /// <param name="lanId">The interface the stream comes in on.</param>
        /// <param name="unitUris">The URIs the unit is reached at.</param>
        /// <param name="interfaces">The Ethernet interfaces of the unit.</param>
        /// <returns>The address to use.</returns>
        public static string AutoIPFilter(this string address, NetworkInterfaceId lanId, IEnumerable<Uri> unitUris, params EthernetInterfaceInformation[] interfaces)
        {
            if (false == IsAutomatic(address))
            {
                return address;
            }

            string interfaceAddress = interfaces?
                .FirstOrDefault(i => i != null && i.Id == lanId && false == IsAutomatic(i.IPAddress))?
                .IPAddress;
            if (interfaceAddress != null)
            {
                return interfaceAddress;
            }

            string host = unitUris?.FirstOrDefault(u => u != null)?.Host;
            return string.IsNullOrEmpty(host) ? address : host;
        }

        private static bool IsAutomatic(string address)
        {
            return string.IsNullOrWhiteSpace(address)
                || string.Equals(address.Trim(), Automatic, StringComparison.OrdinalIgnoreCase)
                || address.Trim() == StreamSourceAddressAutomatic.Ipv4
                || address.Trim() == StreamSourceAddressAutomatic.Ipv6;
        }
    }
}
