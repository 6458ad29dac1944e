namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// How an output paces the frames it decodes.
    /// </summary>
    public enum LatencyMode
    {
        Normal,
        Low,
        Fixed,
    }
}
