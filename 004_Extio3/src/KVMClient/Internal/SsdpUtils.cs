using System;
using System.Globalization;
using MML.SSDP;

namespace KVMClient.Internal
{
    /// <summary>
    /// SSDP request building and answer reading for contacting a Unit directly (unicast SSDP).
    /// </summary>
    internal static class SsdpUtils
    {
        /// <summary>
        /// The port on which Units answer unicast SSDP searches.
        /// </summary>
        public const int UnicastSsdpPort = 11900;

        /// <summary>
        /// Builds an M-SEARCH request for <paramref name="searchTarget"/>.
        /// </summary>
        /// <param name="host">The host searched (an address or name; an IPv6 address in brackets), used in the HOST header of a unicast search.</param>
        /// <param name="searchTarget">The search target, normally the URN of the Unit type looked for.</param>
        /// <param name="multicast">True for a search sent to the SSDP multicast group (HOST is the group, MX is sent); false for a search sent to <paramref name="host"/> on <see cref="UnicastSsdpPort"/>.</param>
        public static byte[] CreateSsdpRequest(string host, string searchTarget, bool multicast)
        {
            if (multicast)
            {
                return SsdpMessage.CreateSearchRequest(
                    SsdpMessage.MulticastAddressIPv4 + ":" + SsdpMessage.MulticastPort.ToString(CultureInfo.InvariantCulture),
                    searchTarget,
                    2);
            }

            return SsdpMessage.CreateSearchRequest(host + ":" + UnicastSsdpPort.ToString(CultureInfo.InvariantCulture), searchTarget, 0);
        }

        /// <summary>
        /// Reads a Unit's answer to a search for <paramref name="unitTypeUrn"/>.
        /// </summary>
        /// <param name="unitTypeUrn">The URN searched for; an answer for another type is not valid. Null or empty accepts any type.</param>
        /// <param name="buffer">The datagram received.</param>
        /// <returns>
        /// The Unit's type URN, UUID and URI, or null if the datagram is not a valid answer (not a
        /// 200 OK, no UUID in the USN, another type, no valid LOCATION). The URI is the web
        /// service of the Unit: the LOCATION's scheme, host and port.
        /// </returns>
        public static UnitDiscoveryEntry ParseSsdpResponse(string unitTypeUrn, byte[] buffer)
        {
            if (!SsdpMessage.TryParseSearchResponse(buffer, out SsdpSearchResponse response))
            {
                return null;
            }

            if (!string.IsNullOrEmpty(unitTypeUrn) &&
                !string.Equals(unitTypeUrn, response.SearchTarget, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (response.Location == null || string.IsNullOrEmpty(response.Location.Host))
            {
                return null;
            }

            var builder = new UriBuilder(response.Location) { Path = string.Empty, Query = string.Empty, Fragment = string.Empty };

            var urn = string.IsNullOrEmpty(response.SearchTarget) ? unitTypeUrn : response.SearchTarget;
            return new UnitDiscoveryEntry(urn, response.Uuid, new UnitUri(builder.Uri));
        }
    }
}
