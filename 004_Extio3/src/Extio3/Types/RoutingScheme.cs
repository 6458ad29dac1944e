namespace Extio3.Types
{
    /// <summary>
    /// How the streams of a transmitter are carried over the network.
    /// </summary>
    public enum RoutingScheme
    {
        /// <summary>One stream per receiver.</summary>
        Unicast = 0,

        /// <summary>One multicast stream shared by the receivers.</summary>
        Multicast = 1,
    }
}
