using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MML.SSDP
{
    /// <summary>
    /// A device found by SSDP search: its identity, description URL and the addresses it has
    /// answered from, with how long ago.
    /// </summary>
    public sealed class Device
    {
        private readonly object syncLock = new object();
        private readonly Dictionary<IPAddress, DateTime> lastSeenByAddress = new Dictionary<IPAddress, DateTime>();
        private Uri uri;

        internal Device(string uuid, string urn, Uri uri)
        {
            Uuid = uuid;
            Urn = urn;
            this.uri = uri;
        }

        /// <summary>
        /// Gets the UUID of the device (from the USN, without the "uuid:" prefix).
        /// </summary>
        public string Uuid { get; }

        /// <summary>
        /// Gets the device type URN the device answered as (the ST of its answers).
        /// </summary>
        public string Urn { get; }

        /// <summary>
        /// Gets the URL of the device description from the latest answer (LOCATION), or
        /// "http://address/" for the answering address when an answer had no valid LOCATION.
        /// </summary>
        public Uri Uri
        {
            get
            {
                lock (syncLock)
                {
                    return uri;
                }
            }
        }

        /// <summary>
        /// Gets every address the device has answered from, with the number of whole seconds since
        /// its latest answer from that address; the most recent first.
        /// </summary>
        public IEnumerable<Tuple<IPAddress, int>> ListOfAddressAndAge
        {
            get
            {
                var now = DateTime.UtcNow;
                lock (syncLock)
                {
                    return lastSeenByAddress
                        .OrderByDescending(kvp => kvp.Value)
                        .Select(kvp => Tuple.Create(kvp.Key, (int)Math.Max(0, (now - kvp.Value).TotalSeconds)))
                        .ToList();
                }
            }
        }

        /// <summary>
        /// Records an answer of the device from <paramref name="address"/>.
        /// </summary>
        internal void Seen(IPAddress address, Uri location)
        {
            lock (syncLock)
            {
                lastSeenByAddress[address] = DateTime.UtcNow;
                if (location != null)
                {
                    uri = location;
                }
                else if (uri == null)
                {
                    uri = new UriBuilder(Uri.UriSchemeHttp, address.ToString()).Uri;
                }
            }
        }
    }
}
