using System;

namespace QUALETRO.Types
{
    /// <summary>
    /// Audio and video kinds a port carries or supports.
    /// </summary>
    [Flags]
    public enum AVCombination
    {
        None = 0,
        Video = 1,
        Audio = 2,
        AudioVideo = Video | Audio,
        HDMI = 4,
        DigitalVideoAndAudio = AudioVideo | HDMI,
    }
}
