namespace Garvevik.Types
{
    /// <summary>
    /// State of a decoder.
    /// </summary>
    public enum DecoderState
    {
        Initializing,
        Ready,
        AttemptingConnect,
        Connecting,
        Decoding,
        LocalDecoding,
    }
}
