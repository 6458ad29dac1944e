using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A video mode: frame size and frame rate.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A video mode: frame size and frame rate.")]
    public class VideoMode
    {
        /// <summary>
        /// Size of a frame, in pixels.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FrameSize), Description = "Size of a frame, in pixels.", IsRequired = true)]
        public FrameSize FrameSize { get; set; }

        /// <summary>
        /// Frame rate.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FrameRate), Description = "Frame rate.", IsRequired = true)]
        public FrameRate FrameRate { get; set; }
    }

    /// <summary>
    /// Size of a video frame, in pixels.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Size of a video frame, in pixels.")]
    public class FrameSize
    {
        /// <summary>
        /// Width, in pixels.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Width), Description = "Width, in pixels.", IsRequired = true)]
        public int Width { get; set; }

        /// <summary>
        /// Height, in pixels.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Height), Description = "Height, in pixels.", IsRequired = true)]
        public int Height { get; set; }
    }

    /// <summary>
    /// A frame rate as a fraction of frames per second.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A frame rate as a fraction of frames per second.")]
    public class FrameRate
    {
        /// <summary>
        /// Numerator of the rate, in frames.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Numerator), Description = "Numerator of the rate, in frames.", IsRequired = true)]
        public uint Numerator { get; set; }

        /// <summary>
        /// Denominator of the rate, in seconds.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Denominator), Description = "Denominator of the rate, in seconds.", IsRequired = true)]
        public uint Denominator { get; set; }

        /// <summary>
        /// Returns the rate in frames per second; 0 when the denominator is 0.
        /// </summary>
        /// <returns>The frames per second.</returns>
        public double AsDouble()
        {
            return Denominator == 0 ? 0.0 : (double)Numerator / Denominator;
        }
    }
}
