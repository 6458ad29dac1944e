/*
 * Lists the states a decoder reports, from stopped through starting, connecting, started and
 * stalled, plus conditions of its stream, EDID sink and HDMI display.
 */
namespace Maevex.Types
{
    /// <summary>
    /// State of a decoder.
    /// </summary>
    public enum DecoderState
    {
        Stopped,
        Starting,
        Connecting,
        Started,
        Stalled,
        StreamUpActiveSourcePresent,
        TxDisplayOnNoStream,
        WaitingForEdidSink,
        NoOutputDisplay,
        HdmiDisplayNoHotPlug,
        HdmiDisplayHotPlugDetected,
    }
}
