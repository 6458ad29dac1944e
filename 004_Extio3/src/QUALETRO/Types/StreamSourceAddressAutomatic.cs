using System;

namespace QUALETRO.Types
{
    /// <summary>
    /// Stream source addresses that mean "the unit picks the address of the interface".
    /// </summary>
    public static class StreamSourceAddressAutomatic
    {
        /// <summary>
        /// Any IPv4 address: the unit streams from the IPv4 address of its interface.
        /// </summary>
        public const string Ipv4 = "0.0.0.0";

        /// <summary>
        /// Any IPv6 address: the unit streams from the IPv6 address of its interface.
        /// </summary>
        public const string Ipv6 = "::";
    }
}
