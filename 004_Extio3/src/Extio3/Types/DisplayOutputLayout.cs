using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// How an output of a receiver shows its sources: one fixed stream, the dynamic content, or
    /// a tiled layout with one stream per region.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "How an output of a receiver shows its sources.")]
    public class DisplayOutputLayout : IDeepCloneable
    {
        /// <summary>
        /// Kind of layout.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Layout), Description = "Kind of layout.", IsRequired = true)]
        public DisplayOutputLayoutType Layout { get; set; }

        /// <summary>
        /// Id of the <see cref="DisplayOutputLayoutRegions"/> used by a tiled layout.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(LayoutId), Description = "Id of the regions layout used by a tiled layout.", IsRequired = true)]
        public int LayoutId { get; set; }

        /// <summary>
        /// Zero-based index of the region whose audio the output plays, for a tiled layout.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AudioSourceIndex), Description = "Zero-based index of the region whose audio is played.", IsRequired = true)]
        public int AudioSourceIndex { get; set; }

        /// <summary>
        /// Streams shown: one for a fixed layout, one per region (in region order, with
        /// <see cref="StreamId.Unused"/> for an empty region) for a tiled layout, none for the
        /// dynamic content.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Streams), Description = "Streams shown, in region order.", IsRequired = true, AllowMultiple = true)]
        public List<StreamId> Streams { get; set; } = new List<StreamId>();

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new DisplayOutputLayout instance</returns>
        public virtual object DeepClone()
        {
            return new DisplayOutputLayout
            {
                Layout = Layout,
                LayoutId = LayoutId,
                AudioSourceIndex = AudioSourceIndex,
                Streams = Streams?.Select(s => s == null ? null : new StreamId(s.Uuid, s.PortIndex)).ToList()
            };
        }
    }

    /// <summary>
    /// Kind of layout of an output of a receiver.
    /// </summary>
    public enum DisplayOutputLayoutType
    {
        /// <summary>One stream fills the output.</summary>
        FIXED = 0,

        /// <summary>The output shows the dynamic content chosen on the receiver.</summary>
        DYNAMIC = 1,

        /// <summary>The output is split into regions, one stream per region.</summary>
        TILED = 2,

        /// <summary>The output shows a blue screen while its source is inactive.</summary>
        BlueScreenForInactive = 3,
    }

    /// <summary>
    /// Identifies a stream: an input port of a transmitter.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "An input port of a transmitter.")]
    public class StreamId : IEquatable<StreamId>
    {
        /// <summary>
        /// The stream of an empty region.
        /// </summary>
        public static readonly StreamId Unused = new StreamId(string.Empty, -1);

        /// <summary>
        /// Creates an empty stream id (for deserialization).
        /// </summary>
        public StreamId()
        {
        }

        /// <summary>
        /// Creates a stream id.
        /// </summary>
        /// <param name="uuid">Uuid of the transmitter.</param>
        /// <param name="portIndex">Zero-based index of the input port.</param>
        public StreamId(string uuid, int portIndex)
        {
            Uuid = uuid;
            PortIndex = portIndex;
        }

        /// <summary>
        /// Uuid of the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Uuid), Description = "Uuid of the transmitter.", IsRequired = true)]
        public string Uuid { get; set; }

        /// <summary>
        /// Zero-based index of the input port of the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PortIndex), Description = "Zero-based index of the input port.", IsRequired = true)]
        public int PortIndex { get; set; }

        /// <summary>
        /// Indicates whether the id names a real stream: a transmitter Uuid and a port index of 0
        /// or more (<see cref="Unused"/> is not valid).
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Uuid) && PortIndex >= 0;
        }

        /// <inheritdoc />
        public bool Equals(StreamId other)
        {
            return !ReferenceEquals(other, null) && string.Equals(Uuid ?? string.Empty, other.Uuid ?? string.Empty, StringComparison.OrdinalIgnoreCase) && PortIndex == other.PortIndex;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as StreamId);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return (StringComparer.OrdinalIgnoreCase.GetHashCode(Uuid ?? string.Empty) * 397) ^ PortIndex;
        }

        /// <summary>
        /// Compares two stream ids by value.
        /// </summary>
        public static bool operator ==(StreamId left, StreamId right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        /// <summary>
        /// Compares two stream ids by value.
        /// </summary>
        public static bool operator !=(StreamId left, StreamId right)
        {
            return !(left == right);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Uuid + ":" + PortIndex;
        }
    }
}
