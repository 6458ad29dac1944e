namespace Extio3.Types
{
    /// <summary>
    /// How strongly a unit reduces its bit rate when the network is congested.
    /// </summary>
    public enum NetworkCongestionControlLevel
    {
        /// <summary>No congestion control.</summary>
        Off = 0,

        /// <summary>Low congestion control.</summary>
        Low = 1,

        /// <summary>Medium congestion control.</summary>
        Mid = 2,

        /// <summary>High congestion control.</summary>
        High = 3,
    }
}
