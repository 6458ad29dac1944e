using System;
using System.Collections;
using System.Collections.Generic;

namespace KVMClient
{
    /// <summary>
    /// An IPv4 address range.  Effectively this provides the capability to scan a network from
    /// one IPv4 address to another, while honoring a host mask.
    /// </summary>
    public class IPV4AddressRange : IEnumerable<UnitUri>
    {
        #region Private Fields

        private readonly string asString;

        private IPV4Address firstAddress;

        private IPV4Address lastAddress;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Constructor.  Specify the first IPv4 address, last address, and
        /// host mask (32-bit mask).  The addresses are automatically ordered
        /// if the first is after the second.
        /// </summary>
        /// <param name="firstAddress">First address to include in a scan. 0 = 0.0.0.0</param>
        /// <param name="lastAddress">Last address to include in a scan. 0xFFFFFFFF = 255.255.255.255</param>
        /// <param name="hostMask">The host IPv4 address mask (32-bit). 0 = 0.0.0.0</param>
        /// <exception cref="ArgumentNullException">If either the first or second addresses are null</exception>
        public IPV4AddressRange(IPV4Address firstAddress, IPV4Address lastAddress, int hostMask)
        {
            if (firstAddress == null)
            {
                throw new ArgumentNullException("firstAddress");
            }

            if (lastAddress == null)
            {
                throw new ArgumentNullException("lastAddress");
            }

            if ((uint)firstAddress.IntegerValue < (uint)lastAddress.IntegerValue)
            {
                // Copies are stored so callers can't change the range through the instances they
                // passed in.
                this.firstAddress = new IPV4Address(firstAddress.IntegerValue);
                this.lastAddress = new IPV4Address(lastAddress.IntegerValue);
            }
            else
            {
                this.firstAddress = new IPV4Address(lastAddress.IntegerValue);
                this.lastAddress = new IPV4Address(firstAddress.IntegerValue);
            }

            // Set before ComputeTotalUsableAddresses, which reads HostMask.
            HostMask = hostMask;

            // Figure out how many addresses there are that will be useful
            // to the caller in a scan operation.
            UsableAddressCount = ComputeTotalUsableAddresses();

            // Freeze the display text.
            asString = FirstAddress.ToString() + "-" + LastAddress.ToString() +
                "/" + (32 - IPV4Address.GetHostMaskBitCount(hostMask)).ToString();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets the number of addresses in this scan that would actually be
        /// used.  This includes first and last address removal according to the
        /// host mask.
        /// </summary>
        public int UsableAddressCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the first IPv4 address in the scan.
        /// </summary>
        /// <exception cref="ArgumentException">If the value is greater than that LastAddress</exception>
        /// <exception cref="ArgumentNullException">If the address is null</exception>
        public IPV4Address FirstAddress
        {
            get
            {
                // Returns a copy; changing the returned address does not alter the range.
                return new IPV4Address(firstAddress.IntegerValue);
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FirstAddress");
                }

                // Setting an equal value skips both validation and recalculation.
                if (firstAddress.IntegerValue != value.IntegerValue)
                {
                    if ((uint)value.IntegerValue > (uint)lastAddress.IntegerValue)
                    {
                        throw new ArgumentException("Address is greater than LastAddress", "FirstAddress");
                    }
                    else
                    {
                        firstAddress = new IPV4Address(value.IntegerValue);
                        // The count has to be recomputed whenever a bound changes, or it goes
                        // stale.
                        UsableAddressCount = ComputeTotalUsableAddresses();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the last IPv4 address in the scan.
        /// </summary>
        /// <exception cref="ArgumentException">If the value is less than that FirstAddress</exception>
        /// <exception cref="ArgumentNullException">If the address is null</exception>
        public IPV4Address LastAddress
        {
            get
            {
                return new IPV4Address(lastAddress.IntegerValue);
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("LastAddress");
                }

                if (lastAddress.IntegerValue != value.IntegerValue)
                {
                    if ((uint)value.IntegerValue < (uint)firstAddress.IntegerValue)
                    {
                        throw new ArgumentException("Address is less than FirstAddress", "LastAddress");
                    }
                    else
                    {
                        lastAddress = new IPV4Address(value.IntegerValue);
                        UsableAddressCount = ComputeTotalUsableAddresses();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the host mask - only return addresses with the specific bits
        /// in the mask for 1.  e.g. a mask of 0x000000FF would mean the last
        /// IPv4 address octet could be treated as set to the host's.
        /// </summary>
        public int HostMask
        {
            get;
            private set;
        }

        #endregion Public Properties

        /// <summary>
        /// Attempt to parse an address range in the format startaddr-endaddr/bitcount
        /// </summary>
        /// <param name="s">The string containing the address range in the format a.b.c.d-w.x.y.z/e where e is the number of bits of host portion to allow.</param>
        /// <param name="range">An IPV4AddressRange instance that's valid if the return value is <c>true</c> and <c>null</c> otherwise.</param>
        /// <returns><c>true</c> if the IPv4 address range was parsed successfully from the input string.</returns>
        public static bool TryParse(string s, out IPV4AddressRange range)
        {
            range = null;

            if (!string.IsNullOrWhiteSpace(s))
            {
                var split = s.Split('-', '/');

                if (split.Length == 3)
                {
                    var indexHyphen = s.IndexOf('-');
                    var indexSlash = s.IndexOf('/');
                    // Rejects input with the slash before the hyphen, which also splits into three
                    // parts.
                    if (indexHyphen != -1 && indexSlash != -1 && indexHyphen < indexSlash)
                    {
                        if (IPV4Address.TryParse(split[0], out IPV4Address first) &&
                            IPV4Address.TryParse(split[1], out IPV4Address second) &&
                            int.TryParse(split[2], out int bits))
                        {
                            // The trailing number is passed to CreateHostMask as a bit count, and
                            // ToString reports 32 minus the host bits. The two agree only when
                            // CreateHostMask takes the network bit count.
                            var hostMask = IPV4Address.CreateHostMask(bits);

                            range = new IPV4AddressRange(first, second, hostMask);

                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #region Public methods

        /// <summary>
        /// Determine if an IPv4 address is contained within this range.
        /// </summary>
        /// <param name="address">The IPv4 address to test. 0 = 0.0.0.0. 0xFFFFFFFF = 255.255.255.255</param>
        /// <returns>True if the address is contained in the address range specified in FirstAddress through LastAddress inclusively.</returns>
        /// <exception cref="ArgumentNullException">If null is passed as the address to search for</exception>
        public bool Contains(IPV4Address address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            // The bounds are compared unsigned, matching the ordering used by the constructor.
            return !((uint)address.IntegerValue < (uint)FirstAddress.IntegerValue) &&
                !((uint)address.IntegerValue > (uint)LastAddress.IntegerValue);
        }

        /// <summary>
        /// Gets an enumerator for the IPv4 range returning UnitUris to search for Units.
        /// </summary>
        /// <returns>A range enumerator returning UnitUri instances (not a collection) to search for Units with broadcasted and/or directed discovery.</returns>
        public IEnumerator<UnitUri> GetEnumerator()
        {
            // Each call returns a new enumerator, so enumerations can run at the same time without
            // sharing state.
            return new UriRangeEnumerator(FirstAddress.IntegerValue, LastAddress.IntegerValue, HostMask);
        }

        /// <summary>
        /// Determines if this IPV4AddressRange instance is equal to another
        /// </summary>
        /// <param name="obj">The other ange instance to compare to.</param>
        /// <returns>True if the two instances are equivalent (first and last address and host mask). False otherwise.</returns>
        public override bool Equals(object obj)
        {
            var range = obj as IPV4AddressRange;
            // Uses == on IPV4Address, which compares values only if that type overloads the
            // operator; FirstAddress and LastAddress return new instances on every read.
            return range != null &&
                FirstAddress == range.FirstAddress &&
                LastAddress == range.LastAddress &&
                HostMask == range.HostMask;
        }

        /// <summary>
        /// Generates a hash for the address range
        /// </summary>
        /// <returns>The calculated hash integer for a IPV4AddressRange instance.</returns>
        public override int GetHashCode()
        {
            // A rotate by 2 is mixed in between fields so that the order of first, last and mask
            // affects the hash.
            int hash = FirstAddress?.GetHashCode() ?? 0;
            hash = (hash << 2) | (hash >> 30);
            // Because of operator precedence this parses as (hash + x) ?? 0.
            hash = hash + LastAddress?.GetHashCode() ?? 0;
            hash = (hash << 2) | (hash >> 30);
            hash += HostMask.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Generates a string representation of the address range.
        /// </summary>
        /// <returns>The first IPv4 address - last IPv4 address / number of bits in network portion</returns>
        public override string ToString()
        {
            return this.asString;
        }

        /// <summary>
        /// Creates a UnitUri range enumerator to search within the specified range.
        /// </summary>
        /// <returns>The nongeneric interface for a range enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new UriRangeEnumerator(FirstAddress.IntegerValue, LastAddress.IntegerValue, HostMask);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Returns the range length minus the addresses the enumerator is meant to skip as network
        /// or broadcast addresses.
        /// </summary>
        private int ComputeTotalUsableAddresses()
        {
            int totalUsableAddresses = 0;
            int firstAddressNoHost;
            int lastAddressNoHost;
            int firstBlockNoHostTrailingOne;
            int resultSansExtraNetIp;
            int hostBitCount;

            // Calculate how many host bits there are on this address range.
            hostBitCount = IPV4Address.GetHostMaskBitCount(HostMask);

            // Extract just the network bits from the addresses.
            firstAddressNoHost = FirstAddress.IntegerValue & ~HostMask;
            lastAddressNoHost = LastAddress.IntegerValue & ~HostMask;

            // Index of the first host block; subtracted from the last block's index to count the
            // blocks the range spans.
            firstBlockNoHostTrailingOne = (int)((uint)firstAddressNoHost >> hostBitCount);

            // [(LastBlockNoHost - FirstBlockNoHostTrailingOne + 1) * 2] - 1
            resultSansExtraNetIp = ((int)((uint)lastAddressNoHost >> hostBitCount) - firstBlockNoHostTrailingOne + 1) * 2;
            if (FirstAddress.IntegerValue != firstAddressNoHost)
            {
                resultSansExtraNetIp--;
            }
            // The last address counts as a broadcast only if all of its host bits are set.
            if (LastAddress.IntegerValue != (lastAddressNoHost | HostMask))
            {
                resultSansExtraNetIp--;
            }

            // Compute full range (include these bits).
            totalUsableAddresses = ((LastAddress.IntegerValue - FirstAddress.IntegerValue) + 1) - resultSansExtraNetIp;

            return totalUsableAddresses;
        }

        #endregion Private methods

        #region Local classes

        /// <summary>
        /// Enumerator for an IPv4 address range which manages the parts of the range to ignore
        /// when returning a UnitUri to the user (e.g. network addresses, broadcasts, etc).
        /// </summary>
        private class UriRangeEnumerator : IEnumerator<UnitUri>
        {
            #region Private Fields

            // To reduce conversion effort in MoveNext
            private readonly int firstAddress;

            private readonly int lastAddress;
            private readonly int hostMask;

            private int currentAddress;
            private bool isDisposed;

            #endregion Private Fields

            #region Public Constructors

            public UriRangeEnumerator(int firstAddress, int lastAddress, int hostMask)
            {
                this.firstAddress = firstAddress;
                this.lastAddress = lastAddress;
                this.hostMask = hostMask;
                this.currentAddress = -1;
                Current = null;
            }

            #endregion Public Constructors

            #region Public Properties

            public UnitUri Current
            {
                get;
                private set;
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            #endregion Public Properties

            #region Public methods

            public bool MoveNext()
            {
                int nextAddress = currentAddress;

                // Initialize to first address.
                if (nextAddress == -1)
                {
                    nextAddress = firstAddress;
                }
                else
                {
                    nextAddress += 1;
                }

                // Check bounds.
                if (nextAddress > lastAddress || nextAddress == int.MaxValue)
                {
                    Current = null;
                    return false;
                }

                // Skip network IDs or broadcasts; a broadcast is followed by the next block's
                // network ID.
                while (nextAddress <= lastAddress && ((nextAddress & hostMask) == 0 || (nextAddress & hostMask) == hostMask))
                {
                    nextAddress += 1;
                }

                // Check bounds.
                if (nextAddress > lastAddress || nextAddress == int.MaxValue)
                {
                    Current = null;
                    return false;
                }

                currentAddress = nextAddress;

                // Each valid address is turned into a plain http UnitUri.
                Current = new UnitUri("http://" + IPV4Address.ToStringAddress(currentAddress));

                return true;
            }

            public void Reset()
            {
                currentAddress = -1;
                Current = null;
            }

            #endregion Public methods

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// There are no resources to release; the flag only makes repeated calls no-ops.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (isDisposed)
                {
                    return;
                }

                isDisposed = true;
            }

            #endregion IDisposable Members
        }

        #endregion Local classes
    }
}
