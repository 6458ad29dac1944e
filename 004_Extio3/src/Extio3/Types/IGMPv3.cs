namespace Extio3.Types
{
    /// <summary>
    /// Use of IGMP version 3 (source-specific multicast) by a receiver.
    /// </summary>
    public enum IGMPv3
    {
        /// <summary>IGMPv3 is used when the network supports it.</summary>
        Auto = 0,

        /// <summary>IGMPv3 is not used.</summary>
        Off = 1,
    }
}
