using System;

namespace SharedResources.Utilities.Public.Shared
{
    /// <summary>
    /// Checks host names given by the user before they are sent to a unit.
    /// </summary>
    public static class DnsHostLookupHelper
    {
        /// <summary>
        /// True when <paramref name="host"/> is an IP address or a well-formed DNS host name
        /// (labels of letters, digits and hyphens, at most 63 characters each, 253 in all). The
        /// name is not resolved: the unit, not this computer, looks it up.
        /// </summary>
        public static bool IsHostValid(this string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return false;
            }

            var kind = Uri.CheckHostName(host.Trim());
            if (kind == UriHostNameType.IPv4 || kind == UriHostNameType.IPv6)
            {
                return true;
            }

            if (kind != UriHostNameType.Dns)
            {
                return false;
            }

            var name = host.Trim().TrimEnd('.');
            if (name.Length == 0 || name.Length > 253)
            {
                return false;
            }

            foreach (var label in name.Split('.'))
            {
                if (label.Length == 0 || label.Length > 63 || label[0] == '-' || label[label.Length - 1] == '-')
                {
                    return false;
                }

                foreach (var c in label)
                {
                    if (!(char.IsLetterOrDigit(c) && c < 128) && c != '-' && c != '_')
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
