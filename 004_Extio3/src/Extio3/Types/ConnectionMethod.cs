namespace Extio3.Types
{
    /// <summary>
    /// How a receiver connects to a transmitter. Explicit values keep stored or transmitted
    /// numbers stable.
    /// </summary>
    public enum ConnectionMethod
    {
        /// <summary>The receiver chooses the method itself when it connects.</summary>
        Auto = 0,

        /// <summary>The receiver keeps the streams of the transmitter ready, so switching to it is immediate.</summary>
        FastSwitch = 1,

        /// <summary>The receiver connects on demand and favours a short connect time.</summary>
        OptimizeConnectTime = 2,

        /// <summary>The receiver connects on demand and favours a low latency and a stable picture.</summary>
        OptimizeLatencyStability = 3,
    }
}
