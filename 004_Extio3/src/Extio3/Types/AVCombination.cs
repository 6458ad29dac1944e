using System;

namespace Extio3.Types
{
    /// <summary>
    /// Audio and video kinds a port supports or carries.
    /// </summary>
    [Flags]
    public enum AVCombination
    {
        /// <summary>Neither audio nor video.</summary>
        None = 0,

        /// <summary>Video.</summary>
        Video = 1,

        /// <summary>Audio.</summary>
        Audio = 2,

        /// <summary>Audio and video.</summary>
        AudioVideo = Video | Audio,
    }
}
