namespace Extio3.Types
{
    /// <summary>
    /// How a network interface gets its IPv6 address. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum IPv6Mode
    {
        AutoConfiguration = 0,
        Dhcp = 1,
        Static = 2,
    }
}
