using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A region of a tiled layout on an output of a receiver. Two selections are equal when they
    /// name the same output and region.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A region of a tiled layout on an output of a receiver.")]
    public class RxRegionSelection : IEquatable<RxRegionSelection>
    {
        /// <summary>
        /// No region: no output, region 0.
        /// </summary>
        public static readonly RxRegionSelection None = new RxRegionSelection { DisplayOutputId = RxDisplayOutputId.NONE, RegionId = 0 };

        /// <summary>
        /// The output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DisplayOutputId), Description = "The output.", IsRequired = true)]
        public RxDisplayOutputId DisplayOutputId { get; set; }

        /// <summary>
        /// Zero-based index of the region in the layout of the output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RegionId), Description = "Zero-based index of the region in the layout of the output.", IsRequired = true)]
        public int RegionId { get; set; }

        /// <summary>
        /// Same output and region (and same type).
        /// </summary>
        public virtual bool Equals(RxRegionSelection other)
        {
            return !ReferenceEquals(other, null) && other.GetType() == GetType()
                && DisplayOutputId == other.DisplayOutputId && RegionId == other.RegionId;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as RxRegionSelection);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return ((int)DisplayOutputId * 397) ^ RegionId;
        }

        /// <summary>Value equality.</summary>
        public static bool operator ==(RxRegionSelection left, RxRegionSelection right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        /// <summary>Value inequality.</summary>
        public static bool operator !=(RxRegionSelection left, RxRegionSelection right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Audio output of a receiver that plays the audio of a region. Explicit values keep stored or
    /// transmitted numbers stable.
    /// </summary>
    public enum RxRegionAudioPlayback
    {
        /// <summary>The headphone output.</summary>
        HEADPHONE = 0,
        /// <summary>The line-out output.</summary>
        LINEOUT = 1,
    }

    /// <summary>
    /// A region of a tiled layout whose audio is played on an audio output of the receiver.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A region of a tiled layout whose audio is played on an audio output.")]
    public class RxRegionAudioPlaybackSelection : RxRegionSelection
    {
        /// <summary>
        /// The audio output that plays the region.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AudioPlayback), Description = "The audio output that plays the region.", IsRequired = true)]
        public RxRegionAudioPlayback AudioPlayback { get; set; }

        /// <summary>
        /// Same output, region and audio output.
        /// </summary>
        public override bool Equals(RxRegionSelection other)
        {
            return base.Equals(other) && ((RxRegionAudioPlaybackSelection)other).AudioPlayback == AudioPlayback;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as RxRegionSelection);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ ((int)AudioPlayback << 16);
        }
    }
}
