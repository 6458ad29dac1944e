/*
 * Lists the sources an audio output can be set to, as an integer-backed enum whose members run
 * from 0 to 43 without gaps.
 */
namespace Extio3.Types
{
    /// <summary>
    /// Source of the audio played on an audio output of a receiver. Zero is None. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum AudioOutputSource
    {
        /// <summary>
        /// Because None is 0, a field or array element of this type that was never assigned reads
        /// as None, not Undefined or Disabled.
        /// </summary>
        None = 0,
        Undefined = 1,
        Disabled = 2,
        MUTE = 3,
        OMIT = 4,
        BREAK = 5,
        AVStream_SingleConnection = 6,
        AVStream_SingleConnection_Audio1 = 7,
        AVStream_SingleConnection_Audio2 = 8,
        AVStream_SingleConnection_Audio3 = 9,
        LineInFromTx_ScreenBased_ChannelAssignedAutomatically = 10,
        LineInFromTx_ChannelAssignedAutomatically = 11,
        LineInFromTx_Audio1 = 12,
        LineInFromTx_Audio2 = 13,
        LineInFromTx_Audio3 = 14,
        LineInFromTx1 = 15,
        LineInFromTx2 = 16,
        LineInFromTx3 = 17,
        LineInFromTx4 = 18,
        DigitalFromTx1 = 19,
        DigitalFromTx2 = 20,
        DigitalFromTx3 = 21,
        DigitalFromTx4 = 22,
        HdmiOut1 = 23,
        HdmiOut2 = 24,
        HdmiOut3 = 25,
        HdmiOut4 = 26,
        Display1 = 27,
        Display2 = 28,
        Display3 = 29,
        Display4 = 30,
        AudioBackch = 31,
        AudioFromAudioTransmitter = 32,
        RegionSelectionFromToggleSelection = 33,
        RegionSelectionFromToggleSelectionAnalog = 34,
        RX_AUDIO_CHANNEL_1 = 35,
        RX_AUDIO_CHANNEL_2 = 36,
        RX_DYNAMIC_CONTENT = 37,
        RX_TILEDLAYOUT_REGION_1 = 38,
        RX_TILEDLAYOUT_REGION_2 = 39,
        RX_CONFIGURED_DISPLAY_BREAK = 40,
        RX_CONFIGURED_DISPLAY_BREAK_AWARE = 41,
        RX_EXTENDED_CONTENT_BREAK = 42,
        /// <summary>
        /// A new source goes after this member and takes 44. Renumbering a member or reusing a
        /// value would change what an already stored or received number decodes to.
        /// </summary>
        RX_EXTENDED_CONTENT_BREAK_AWARE = 43,
    }
}
