/*
 * Pairs a generic enum-values helper with a small SDP reader. Parse splits the session text into
 * lines, hands the address part of each o= and c= line to ParseSDPIpAddress, and keeps the last
 * value found for each. ParseSDPIpAddress checks the "IN IP" prefix, reads the version digit,
 * strips a "/xx" suffix from IPv4 text and checks that the parsed family matches the digit.
 */
namespace AppCommon.Util
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    using AppCommon.ViewModels;

    public static class EnumExtensions
    {
        public static T[] GetValues<T>()
        {
            // The as-cast gives null instead of throwing if the returned array is not a T[].
            return Enum.GetValues(typeof(T)) as T[];
        }
    }

    public class SessionDescriptionProtocolParser
    {
        public IPAddress OriginIpAddress
        {
            get;
            private set;
        }

        public IPAddress ConnectionIpAddress
        {
            get;
            private set;
        }

        public static SessionDescriptionProtocolParser Parse(string sdpString)
        {
            // Splitting on both CR and LF and dropping empty entries handles CRLF and LF line
            // endings alike.
            var rows = sdpString.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            IPAddress originIp = null;
            IPAddress connectionIp = null;

            foreach (var row in rows)
            {
                if (row.StartsWith("c="))
                {
                    // A later c= line overwrites an earlier one, so the last connection line wins.
                    connectionIp = ParseSDPIpAddress(row.Substring("c=".Length));
                }

                if (row.StartsWith("o="))
                {
                    var remainingRow = row.Substring("c=".Length);
                    originIp = ParseSDPIpAddress(string.Join(" ", remainingRow.Split(' ').Skip(3)));
                }
            }

            return new SessionDescriptionProtocolParser { ConnectionIpAddress = connectionIp, OriginIpAddress = originIp };
        }

        static IPAddress ParseSDPIpAddress(string sdpIpString)
        {
            const string SDP_IP_TYPE = "IN IP";

            if (!sdpIpString.StartsWith(SDP_IP_TYPE))
            {
                throw new NotSupportedException("Unsupported protocol type: " + sdpIpString);
            }

            var protocolType = sdpIpString.Substring(SDP_IP_TYPE.Length)[0];

            var ipAddress = sdpIpString.Substring(SDP_IP_TYPE.Length + 2);

            // cidr strings may end in /xx, which is not supported by UdpClient see bug https://github.com/mono/mono/pull/2569
            var subnetIndex = ipAddress.IndexOf('/');
            if (protocolType == '4' && subnetIndex >= 0)
            {
                // strip the subnet for bug https://github.com/mono/mono/pull/2569
                ipAddress = ipAddress.Substring(0, subnetIndex);
            }

            var result = IPAddress.Parse(ipAddress);

            // A digit other than 4 or 6 skips both checks, and the parsed address is returned.
            if (protocolType == '4' && result.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new NotSupportedException($"Expected an IPv4 address got: {result}");
            }
            else if (protocolType == '6' && result.AddressFamily != AddressFamily.InterNetworkV6)
            {
                throw new NotSupportedException($"Expected an IPv6 address got: {result}");
            }

            return result;
        }
    }
}
