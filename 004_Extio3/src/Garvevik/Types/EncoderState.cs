namespace Garvevik.Types
{
    /// <summary>
    /// State of an encoder.
    /// </summary>
    public enum EncoderState
    {
        Initializing,
        Ready,
        AwaitingConnection,
        Encoding,
        Recording,
    }
}
