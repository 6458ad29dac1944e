// Stand-in for UPNPLib.UPnPDeviceFinder (Windows' COM UPnP API): asynchronous device searches.
// Each search runs in managed code (see SsdpSearch): SSDP M-SEARCH over UDP multicast, the
// answers' description documents fetched over HTTP, and the callback told of each device.
using System;
using System.Collections.Generic;

namespace UPNPLib
{
    /// <summary>
    /// Finds UPnP devices of a type. A search is created with <see cref="CreateAsyncFind"/>,
    /// started with <see cref="StartAsyncFind"/> and runs, reporting devices to its callback, until
    /// <see cref="CancelAsyncFind"/>.
    /// </summary>
    public class UPnPDeviceFinder : IUPnPAddressFamilyControl
    {
        private const int AddressFamilyIPv4 = 1;
        private const int AddressFamilyIPv6 = 2;

        private readonly object sync = new object();
        private readonly Dictionary<int, SsdpSearch> searches = new Dictionary<int, SsdpSearch>();
        private int lastSearchId;
        private int addressFamily = AddressFamilyIPv4 | AddressFamilyIPv6;

        /// <summary>Sets the address families for searches started afterwards: 1 = IPv4, 2 = IPv6, 3 = both (the default).</summary>
        /// <exception cref="ArgumentOutOfRangeException">Neither IPv4 nor IPv6 is chosen.</exception>
        public void SetAddressFamily(int dwFlags)
        {
            int family = dwFlags & (AddressFamilyIPv4 | AddressFamilyIPv6);
            if (family == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(dwFlags), dwFlags, "1 (IPv4), 2 (IPv6) or 3 (both) expected.");
            }

            lock (sync)
            {
                addressFamily = family;
            }
        }

        /// <summary>Creates a search for devices of a type; it starts with <see cref="StartAsyncFind"/>.</summary>
        /// <param name="bstrTypeURI">
        /// The search target: a device type URN, "upnp:rootdevice", "ssdp:all", or a device's "uuid:...".
        /// </param>
        /// <param name="dwFlags">Reserved; must be 0.</param>
        /// <param name="punkDeviceFinderCallback">The <see cref="IUPnPDeviceFinderCallback"/> to report to.</param>
        /// <returns>The search's identifier.</returns>
        public int CreateAsyncFind(string bstrTypeURI, int dwFlags, object punkDeviceFinderCallback)
        {
            if (string.IsNullOrWhiteSpace(bstrTypeURI))
            {
                throw new ArgumentException("A search target is required.", nameof(bstrTypeURI));
            }

            if (!(punkDeviceFinderCallback is IUPnPDeviceFinderCallback callback))
            {
                throw new ArgumentException("The callback must implement IUPnPDeviceFinderCallback.", nameof(punkDeviceFinderCallback));
            }

            lock (sync)
            {
                int searchId = ++lastSearchId;
                searches[searchId] = new SsdpSearch(searchId, bstrTypeURI.Trim(), callback);
                return searchId;
            }
        }

        /// <summary>Starts a search created by <see cref="CreateAsyncFind"/>.</summary>
        /// <exception cref="ArgumentException">There is no such search.</exception>
        /// <exception cref="InvalidOperationException">The search has been started already.</exception>
        public void StartAsyncFind(int lFindData)
        {
            SsdpSearch search;
            int family;
            lock (sync)
            {
                if (!searches.TryGetValue(lFindData, out search))
                {
                    throw new ArgumentException("There is no search " + lFindData + ".", nameof(lFindData));
                }

                family = addressFamily;
            }

            search.Start((family & AddressFamilyIPv4) != 0, (family & AddressFamilyIPv6) != 0);
        }

        /// <summary>
        /// Stops a search. No callback of it runs after this returns. An unknown identifier is
        /// ignored.
        /// </summary>
        public void CancelAsyncFind(int lFindData)
        {
            SsdpSearch search;
            lock (sync)
            {
                if (!searches.TryGetValue(lFindData, out search))
                {
                    return;
                }

                searches.Remove(lFindData);
            }

            search.Cancel();
        }
    }
}
