using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Video mode of an input or output: its frame size and frame rate, progressive or
    /// interlaced. Modes are values: two are equal when frame size, frame rate and scanning are.
    /// </summary>
    [DataContract, Serializable]
    public class VideoMode : Extio3.Types.IDeepCloneable, IEquatable<VideoMode>
    {
        /// <summary>
        /// Size of a frame, in pixels.
        /// </summary>
        [DataMember]
        public Size FrameSize { get; set; }

        /// <summary>
        /// Frames per second.
        /// </summary>
        [DataMember]
        public FrameRate FrameRate { get; set; }

        /// <summary>
        /// True for an interlaced mode.
        /// </summary>
        [DataMember]
        public bool IsInterlaced { get; set; }

        /// <summary>
        /// Returns a copy of the mode that shares nothing with it.
        /// </summary>
        public VideoMode DeepClone()
        {
            return new VideoMode
            {
                FrameSize = FrameSize == null ? null : new Size { Width = FrameSize.Width, Height = FrameSize.Height },
                FrameRate = FrameRate == null ? null : new FrameRate { Numerator = FrameRate.Numerator, Denominator = FrameRate.Denominator },
                IsInterlaced = IsInterlaced,
            };
        }

        object Extio3.Types.IDeepCloneable.DeepClone()
        {
            return DeepClone();
        }

        /// <inheritdoc/>
        public bool Equals(VideoMode other)
        {
            return other != null
                   && IsInterlaced == other.IsInterlaced
                   && FrameSize?.Width == other.FrameSize?.Width && FrameSize?.Height == other.FrameSize?.Height
                   && FrameRate?.Numerator == other.FrameRate?.Numerator && FrameRate?.Denominator == other.FrameRate?.Denominator;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as VideoMode);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return (FrameSize?.Width ?? 0) ^ ((FrameSize?.Height ?? 0) << 12) ^ ((FrameRate?.Numerator ?? 0) << 20) ^ (IsInterlaced ? 1 << 30 : 0);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"{FrameSize?.Width}x{FrameSize?.Height}{(IsInterlaced ? "i" : "p")}{FrameRate?.AsDouble():0.##}";
        }
    }
}
