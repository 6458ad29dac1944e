using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace KVMClient
{
    /// <summary>
    /// The Units the monitor leaves out: by IP address, by IPv4 address range or by UUID. An
    /// excluded Unit is neither added by discovery nor kept if it is already monitored.
    /// </summary>
    public class UnitsExclusion
    {
        #region Private Fields

        private readonly object sync = new object();
        private readonly HashSet<IPAddress> ipAddresses = new HashSet<IPAddress>();
        private readonly List<IPV4AddressRange> ipAddressRanges = new List<IPV4AddressRange>();
        private readonly HashSet<string> uuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly UnitsMonitor unitsMonitor;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// Creates the exclusion list of <paramref name="unitsMonitor"/>, which is told to drop the
        /// Units that an added exclusion covers.
        /// </summary>
        internal UnitsExclusion(UnitsMonitor unitsMonitor)
        {
            this.unitsMonitor = unitsMonitor ?? throw new ArgumentNullException(nameof(unitsMonitor));
        }

        #endregion Internal Constructors

        #region Public Methods

        /// <summary>
        /// Excludes the Units at the given addresses (IPv4 or IPv6 text). Texts that are not
        /// addresses are ignored. Null excludes nothing.
        /// </summary>
        public Task ExcludeIpAddressesAsync(IEnumerable<string> addresses)
        {
            lock (sync)
            {
                foreach (var text in addresses ?? Enumerable.Empty<string>())
                {
                    if (!string.IsNullOrWhiteSpace(text) && IPAddress.TryParse(text.Trim().Trim('[', ']'), out IPAddress address))
                    {
                        ipAddresses.Add(address);
                    }
                }
            }

            return unitsMonitor.RemoveExcludedUnitsAsync();
        }

        /// <summary>
        /// Excludes the Units in the given IPv4 ranges, each written "first-last/bits" (see
        /// <see cref="IPV4AddressRange.TryParse(string, out IPV4AddressRange)"/>). Texts that are
        /// not ranges are ignored. Null excludes nothing.
        /// </summary>
        public Task ExcludeIpAddressRangesAsync(IEnumerable<string> ranges)
        {
            lock (sync)
            {
                foreach (var text in ranges ?? Enumerable.Empty<string>())
                {
                    if (IPV4AddressRange.TryParse(text?.Trim(), out IPV4AddressRange range) && !ipAddressRanges.Contains(range))
                    {
                        ipAddressRanges.Add(range);
                    }
                }
            }

            return unitsMonitor.RemoveExcludedUnitsAsync();
        }

        /// <summary>
        /// Excludes the Units with the given UUIDs (case ignored). Null excludes nothing.
        /// </summary>
        public Task ExcludeUuidsAsync(IEnumerable<string> unitUuids)
        {
            lock (sync)
            {
                foreach (var uuid in unitUuids ?? Enumerable.Empty<string>())
                {
                    if (!string.IsNullOrWhiteSpace(uuid))
                    {
                        uuids.Add(uuid.Trim());
                    }
                }
            }

            return unitsMonitor.RemoveExcludedUnitsAsync();
        }

        /// <summary>
        /// Gets a value indicating whether the Unit <paramref name="uuid"/> (may be null or empty
        /// when unknown) reachable at <paramref name="uri"/> (may be null) is excluded: its UUID
        /// or any of its hosts is.
        /// </summary>
        public bool IsExcluded(string uuid, UnitUri uri)
        {
            lock (sync)
            {
                if (!string.IsNullOrWhiteSpace(uuid) && uuids.Contains(uuid.Trim()))
                {
                    return true;
                }

                return uri != null && uri.Uris.Any(u => IsHostExcluded(u));
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Must be called under the lock.
        /// </summary>
        private bool IsHostExcluded(Uri uri)
        {
            if (uri == null || !IPAddress.TryParse(uri.Host.Trim('[', ']'), out IPAddress address))
            {
                return false;
            }

            if (ipAddresses.Contains(address))
            {
                return true;
            }

            if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ipAddressRanges.Count > 0 &&
                IPV4Address.TryParse(address.ToString(), out IPV4Address ipv4))
            {
                return ipAddressRanges.Any(r => r.Contains(ipv4));
            }

            return false;
        }

        #endregion Private Methods
    }
}
