namespace QUALETRO.Types
{
    /// <summary>
    /// How a stream is carried over the network.
    /// </summary>
    public enum RoutingScheme
    {
        Unicast,
        Multicast,
        UnicastIpSource,
        TransportStream,
        InternalTransportStream,
        ElementaryStream,
    }
}
