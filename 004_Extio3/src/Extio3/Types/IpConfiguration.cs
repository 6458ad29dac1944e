namespace Extio3.Types
{
    /// <summary>
    /// IP versions an Ethernet interface uses.
    /// </summary>
    public enum IpConfiguration
    {
        /// <summary>Both IPv4 and IPv6.</summary>
        IPv4AndIPv6 = 0,

        /// <summary>IPv4 only.</summary>
        IPv4Only = 1,

        /// <summary>IPv6 only.</summary>
        IPv6Only = 2,
    }
}
