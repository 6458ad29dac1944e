namespace Garvevik.Types
{
    /// <summary>
    /// Duplex of a network link.
    /// </summary>
    public enum NetworkDuplex
    {
        Half,
        Full,
    }
}
