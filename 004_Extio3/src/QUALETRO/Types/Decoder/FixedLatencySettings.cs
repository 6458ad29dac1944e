namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Limits of a decoder output's fixed latency (<see cref="LatencyMode.Fixed"/>), in
    /// milliseconds.
    /// </summary>
    public static class FixedLatencySettings
    {
        public const uint FixedLatencyMinValue = 50;

        public const uint FixedLatencyMaxValue = 1000;
    }
}
