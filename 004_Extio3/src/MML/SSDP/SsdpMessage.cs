using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MML.SSDP
{
    /// <summary>
    /// Builds SSDP search requests and reads search responses (HTTP over UDP, UPnP Device
    /// Architecture 1.1, section 1.3).
    /// </summary>
    internal static class SsdpMessage
    {
        /// <summary>The SSDP IPv4 multicast group.</summary>
        public const string MulticastAddressIPv4 = "239.255.255.250";

        /// <summary>The SSDP IPv6 link-local multicast group.</summary>
        public const string MulticastAddressIPv6 = "FF02::C";

        /// <summary>The SSDP port.</summary>
        public const int MulticastPort = 1900;

        private const string UuidPrefix = "uuid:";

        /// <summary>
        /// Builds an M-SEARCH request.
        /// </summary>
        /// <param name="host">Value of the HOST header: "239.255.255.250:1900" for a multicast search, the Unit's "address:port" for a unicast one.</param>
        /// <param name="searchTarget">The search target (ST), e.g. a device type URN.</param>
        /// <param name="maxWaitSeconds">The MX header (how long devices may delay their answer); only multicast searches carry it, pass 0 to leave it out.</param>
        public static byte[] CreateSearchRequest(string host, string searchTarget, int maxWaitSeconds)
        {
            var sb = new StringBuilder();
            sb.Append("M-SEARCH * HTTP/1.1\r\n");
            sb.Append("HOST: ").Append(host).Append("\r\n");
            sb.Append("MAN: \"ssdp:discover\"\r\n");
            if (maxWaitSeconds > 0)
            {
                sb.Append("MX: ").Append(maxWaitSeconds.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            }
            sb.Append("ST: ").Append(searchTarget).Append("\r\n");
            sb.Append("\r\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Reads an SSDP search response ("HTTP/1.1 200 OK" with ST, USN and LOCATION headers).
        /// </summary>
        /// <param name="buffer">The datagram received.</param>
        /// <param name="response">The response read, or null.</param>
        /// <returns>True if the datagram is a 200 OK search response whose USN carries a UUID.</returns>
        public static bool TryParseSearchResponse(byte[] buffer, out SsdpSearchResponse response)
        {
            response = null;

            if (buffer == null || buffer.Length == 0)
            {
                return false;
            }

            string text;
            try
            {
                text = Encoding.UTF8.GetString(buffer);
            }
            catch (ArgumentException)
            {
                return false;
            }

            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var statusParts = lines[0].Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (statusParts.Length < 2 ||
                !statusParts[0].StartsWith("HTTP/1.", StringComparison.OrdinalIgnoreCase) ||
                statusParts[1] != "200")
            {
                return false;
            }

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                var line = lines[i];
                if (line.Length == 0)
                {
                    // End of the headers.
                    break;
                }

                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    // A repeated header keeps its first value.
                    var name = line.Substring(0, colon).Trim();
                    if (!headers.ContainsKey(name))
                    {
                        headers[name] = line.Substring(colon + 1).Trim();
                    }
                }
            }

            headers.TryGetValue("USN", out string usn);
            var uuid = GetUuidFromUsn(usn);
            if (string.IsNullOrEmpty(uuid))
            {
                return false;
            }

            headers.TryGetValue("ST", out string searchTarget);
            headers.TryGetValue("LOCATION", out string locationText);
            Uri location = null;
            if (!string.IsNullOrWhiteSpace(locationText))
            {
                Uri.TryCreate(locationText, UriKind.Absolute, out location);
            }

            response = new SsdpSearchResponse(searchTarget ?? string.Empty, usn, uuid, location);
            return true;
        }

        /// <summary>
        /// Gets the UUID of a USN such as "uuid:1234-abcd::urn:schemas-upnp-org:device:X:1" (here
        /// "1234-abcd"); null if the USN does not start with "uuid:".
        /// </summary>
        private static string GetUuidFromUsn(string usn)
        {
            if (string.IsNullOrEmpty(usn) || !usn.StartsWith(UuidPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var uuid = usn.Substring(UuidPrefix.Length);
            int separator = uuid.IndexOf("::", StringComparison.Ordinal);
            if (separator >= 0)
            {
                uuid = uuid.Substring(0, separator);
            }

            return uuid.Trim();
        }
    }

    /// <summary>
    /// The fields of an SSDP search response that discovery needs.
    /// </summary>
    internal sealed class SsdpSearchResponse
    {
        public SsdpSearchResponse(string searchTarget, string uniqueServiceName, string uuid, Uri location)
        {
            SearchTarget = searchTarget;
            UniqueServiceName = uniqueServiceName;
            Uuid = uuid;
            Location = location;
        }

        /// <summary>Gets the ST header: what the device answered as.</summary>
        public string SearchTarget { get; }

        /// <summary>Gets the USN header.</summary>
        public string UniqueServiceName { get; }

        /// <summary>Gets the UUID part of the USN.</summary>
        public string Uuid { get; }

        /// <summary>Gets the LOCATION header (URL of the device description), or null if missing or invalid.</summary>
        public Uri Location { get; }
    }
}
