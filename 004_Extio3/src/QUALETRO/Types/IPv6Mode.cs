namespace QUALETRO.Types
{
    /// <summary>
    /// How a network interface of a unit gets its IPv6 address.
    /// </summary>
    public enum IPv6Mode
    {
        Dhcp,
        Static,
    }
}
