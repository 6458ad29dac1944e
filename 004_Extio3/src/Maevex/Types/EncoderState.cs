namespace Maevex.Types
{
    /// <summary>
    /// State of an encoder.
    /// </summary>
    public enum EncoderState
    {
        Ready,
        Monitoring,
        Recording,
        Paused,
        NoSignal,
        SignalLocked,
        SignalUnlocked,
        SignalOverscan,
        SignalReduction,
    }
}
