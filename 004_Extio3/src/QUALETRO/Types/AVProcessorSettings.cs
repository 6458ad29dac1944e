using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an audio/video processor module.
    /// </summary>
    [DataContract, Serializable]
    public class AVProcessorSettings : ModuleSettings
    {
        /// <summary>
        /// Size of the picture the processor makes.
        /// </summary>
        [DataMember]
        public Size FrameSize { get; set; } = new Size { Width = 1920, Height = 1080 };

        /// <summary>
        /// Frame rate of the picture the processor makes.
        /// </summary>
        [DataMember]
        public Extio3.Types.FrameRate FrameRate { get; set; } = new Extio3.Types.FrameRate { Numerator = 60, Denominator = 1 };

        /// <summary>
        /// Pixel format of the picture the processor makes.
        /// </summary>
        [DataMember]
        public PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Colour of the parts of the picture that no source covers.
        /// </summary>
        [DataMember]
        public Extio3.Types.ArgbPixel BackgroundColor { get; set; }

        /// <summary>
        /// True to go on making pictures when an input is lost.
        /// </summary>
        [DataMember]
        public bool InputFailSafe { get; set; }
    }
}
