/*
 * Checks IPV4AddressRange end to end. TryParse must accept only the "start-end/bits" form and put
 * reversed bounds in order. Contains must include both ends. Enumeration must skip each block's
 * network and broadcast address and agree with UsableAddressCount. Equality must weigh both bounds
 * and the mask.
 */
using System.Linq;
using Extio3.Types;
using KVMClient;
using Xunit;

namespace Tests
{
    public class IPV4AddressRangeTests
    {
        [Fact]
        public void TryParse_AcceptsStartEndAndNetworkBits_AndRejectsOtherForms()
        {
            Assert.True(IPV4AddressRange.TryParse("10.1.2.3-10.1.2.40/24", out var range));
            Assert.Equal("10.1.2.3-10.1.2.40/24", range.ToString());
            // A /24 leaves eight host bits, so the host mask is 0xFF.
            Assert.Equal(0xFF, range.HostMask);

            // The prefix must follow the end address, not the start; a failed parse also sets the
            // out value to null.
            Assert.False(IPV4AddressRange.TryParse("10.1.2.3/24-10.1.2.40", out range));
            Assert.Null(range);
            Assert.False(IPV4AddressRange.TryParse("10.1.2.3-10.1.2.40", out _));
            Assert.False(IPV4AddressRange.TryParse("10.1.2.x-10.1.2.40/24", out _));
            Assert.False(IPV4AddressRange.TryParse(" ", out _));
        }

        [Fact]
        public void Contains_IsInclusive_AndBoundsAreOrdered()
        {
            Assert.True(IPV4AddressRange.TryParse("192.168.1.200-192.168.1.10/24", out var range));
            // The text gives .200 before .10, yet FirstAddress is the lower one, so parsing orders
            // the two bounds.
            Assert.Equal("192.168.1.10", range.FirstAddress.ToString());
            Assert.Equal("192.168.1.200", range.LastAddress.ToString());

            Assert.True(IPV4Address.TryParse("192.168.1.10", out IPV4Address first));
            Assert.True(IPV4Address.TryParse("192.168.1.200", out IPV4Address last));
            Assert.True(IPV4Address.TryParse("192.168.1.201", out IPV4Address after));
            Assert.True(range.Contains(first));
            Assert.True(range.Contains(last));
            Assert.False(range.Contains(after));
        }

        [Fact]
        public void Enumeration_SkipsNetworkAndBroadcastAddresses()
        {
            Assert.True(IPV4AddressRange.TryParse("10.0.0.0-10.0.0.255/24", out var range));
            // Each enumerated item carries its address as Primary.Host.
            var hosts = range.Select(u => u.Primary.Host).ToList();

            Assert.Equal("10.0.0.1", hosts.First());
            Assert.Equal("10.0.0.254", hosts.Last());
            Assert.Equal(254, hosts.Count);
            Assert.Equal(hosts.Count, range.UsableAddressCount);

            // A range over three blocks skips each block's network and broadcast address.
            Assert.True(IPV4AddressRange.TryParse("10.0.0.5-10.0.2.7/24", out range));
            hosts = range.Select(u => u.Primary.Host).ToList();
            Assert.DoesNotContain("10.0.1.0", hosts);
            // Block 10.0.0 gives .5 through .254, which is 250; block 10.0.1 gives .1 through
            // .254, which is 254; block 10.0.2 gives .1 through .7, which is 7.
            Assert.Equal(250 + 254 + 7, hosts.Count);
            Assert.Equal(hosts.Count, range.UsableAddressCount);
        }

        [Fact]
        public void Equality_ComparesBoundsAndMask()
        {
            IPV4AddressRange.TryParse("10.0.0.1-10.0.0.9/24", out var a);
            IPV4AddressRange.TryParse("10.0.0.9-10.0.0.1/24", out var b);
            IPV4AddressRange.TryParse("10.0.0.1-10.0.0.9/16", out var c);

            // b names the same bounds in reverse order, so it equals a once ordered; c differs
            // only in its mask.
            Assert.True(a.Equals(b));
            Assert.False(a.Equals(c));
        }
    }
}
