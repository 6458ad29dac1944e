namespace QUALETRO.Types
{
    /// <summary>
    /// How a network interface of a unit gets its IPv4 address.
    /// </summary>
    public enum IPv4Mode
    {
        Dhcp,
        Static,
    }
}
