namespace Extio3.Types
{
    /// <summary>
    /// Where a receiver sends the back-channel audio (microphone or line in) toward the transmitters. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum RxBackChannelAudioDestination
    {
        LowestOutput = 0,
        HighestOutput = 1,
        HdmiOut1 = 2,
        HdmiOut2 = 3,
        OnboardMic = 4,
        DYNAMIC_CONTENT = 5,
        TILED_LAYOUT_REGION = 6,
        DynamicToActiveResolutionMode = 7,
        FixedToHighestResolutionMode = 8,
    }
}
