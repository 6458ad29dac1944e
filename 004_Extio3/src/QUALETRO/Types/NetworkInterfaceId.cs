namespace QUALETRO.Types
{
    /// <summary>
    /// Identifies a network interface of a unit.
    /// </summary>
    public enum NetworkInterfaceId
    {
        Network1,
        Network2,
    }
}
