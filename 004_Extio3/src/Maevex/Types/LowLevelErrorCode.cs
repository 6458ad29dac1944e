namespace Maevex.Types
{
    /// <summary>
    /// Error codes reported by the unit itself.
    /// </summary>
    public enum LowLevelErrorCode
    {
        None,
        TIMEOUT,
        StartSingleDeviceFailure,
        DecodingStreamConnecting,
    }
}
