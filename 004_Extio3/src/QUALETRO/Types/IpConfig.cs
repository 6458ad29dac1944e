using System;

namespace QUALETRO.Types
{
    /// <summary>
    /// The IP configurations a network interface of a unit can have: which IP versions it uses
    /// and whether their addresses are obtained automatically or set by hand. A configuration
    /// that includes <see cref="Dhcpv4"/> or <see cref="StaticIpv4"/> uses IPv4
    /// (<see cref="IPv4"/>); one that includes <see cref="Dhcpv6"/> or <see cref="StaticIpv6"/>
    /// uses IPv6 (<see cref="IPv6"/>).
    /// </summary>
    [Flags]
    public enum IpConfig
    {
        None = 0,
        IPv4 = 1,
        IPv6 = 2,
        Dhcpv4 = 4 | IPv4,
        StaticIpv4 = 8 | IPv4,
        Dhcpv6 = 16 | IPv6,
        StaticIpv6 = 32 | IPv6,
    }
}
