namespace Extio3.Types
{
    /// <summary>
    /// Quality of the video encoding of a transmitter, against its bit rate.
    /// </summary>
    public enum EncodingQualityLevel
    {
        /// <summary>Low quality, lowest bit rate.</summary>
        Low = 0,

        /// <summary>Medium quality.</summary>
        Mid = 1,

        /// <summary>High quality.</summary>
        High = 2,

        /// <summary>Very high quality, highest bit rate.</summary>
        VeryHigh = 3,
    }
}
