namespace Extio3.Types
{
    /// <summary>
    /// How a network interface gets its IPv4 address. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum IPv4Mode
    {
        Dhcp = 0,
        Static = 1,
    }
}
