namespace QUALETRO.Types.Decoder.ContextDetails.Types
{
    /// <summary>
    /// State of the fixed latency of a decoder output: none asked, applied (Ok), or not applied
    /// because the output or the configuration does not allow it.
    /// </summary>
    public enum FixedLatencyStatusType
    {
        None,
        Ok,
        Unsupported,
        UnsupportedConfiguration,
    }
}
