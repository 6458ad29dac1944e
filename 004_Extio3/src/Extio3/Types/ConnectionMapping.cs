using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// How the sources of a connection are mapped onto the outputs of a receiver; sent by an
    /// advanced connection or stored in an aggregation.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "How the sources of a connection are mapped onto the outputs of the receiver.")]
    public partial class ConnectionMapping : IDeepCloneable
    {
        /// <summary>
        /// Layout of each output of the receiver that shows something, by output. An output not
        /// in the dictionary shows no source.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DisplayOutputLayoutById), Description = "Layout of each output that shows something, by output.", IsRequired = true)]
        public Dictionary<RxDisplayOutputId, DisplayOutputLayout> DisplayOutputLayoutById { get; set; } = new Dictionary<RxDisplayOutputId, DisplayOutputLayout>();

        /// <summary>
        /// Where the back-channel audio of the receiver is sent.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AudioBackChannelDestination), Description = "Where the back-channel audio is sent.", IsRequired = true)]
        public RxBackChannelAudioDestination AudioBackChannelDestination { get; set; }

        /// <summary>
        /// Region of a tiled layout whose source gets the back-channel audio, when
        /// <see cref="AudioBackChannelDestination"/> is a tiled layout region; otherwise null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AudioBackChannelDestinationRegion), Description = "Region whose source gets the back-channel audio.", IsRequired = false)]
        public RxRegionSelection AudioBackChannelDestinationRegion { get; set; }

        /// <summary>
        /// Where the back-channel audio is taken from.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AudioBackChannelSource), Description = "Where the back-channel audio is taken from.", IsRequired = true)]
        public RxBackChannelAudioSource AudioBackChannelSource { get; set; }

        /// <summary>
        /// Source of the headphone output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(HeadphoneAudioSource), Description = "Source of the headphone output.", IsRequired = true)]
        public AudioOutputSource HeadphoneAudioSource { get; set; }

        /// <summary>
        /// Region of a tiled layout played on the headphone output, or null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(HeadphoneSourceRegion), Description = "Region played on the headphone output.", IsRequired = false)]
        public RxRegionAudioPlaybackSelection HeadphoneSourceRegion { get; set; }

        /// <summary>
        /// Source of the line out output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(LineoutAudioSource), Description = "Source of the line out output.", IsRequired = true)]
        public AudioOutputSource LineoutAudioSource { get; set; }

        /// <summary>
        /// Region of a tiled layout played on the line out output, or null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(LineoutSourceRegion), Description = "Region played on the line out output.", IsRequired = false)]
        public RxRegionAudioPlaybackSelection LineoutSourceRegion { get; set; }

        /// <summary>
        /// Region of a tiled layout whose source gets the RS-232 data, or null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Rs232DestinationRegion), Description = "Region whose source gets the RS-232 data.", IsRequired = false)]
        public RxRegionSelection Rs232DestinationRegion { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new ConnectionMapping instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new ConnectionMapping());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a ConnectionMapping; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is ConnectionMapping target)
            {
                target.DisplayOutputLayoutById = DisplayOutputLayoutById?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value?.DeepClone() as DisplayOutputLayout);
                target.AudioBackChannelDestination = AudioBackChannelDestination;
                target.AudioBackChannelDestinationRegion = CloneRegion(AudioBackChannelDestinationRegion);
                target.AudioBackChannelSource = AudioBackChannelSource;
                target.HeadphoneAudioSource = HeadphoneAudioSource;
                target.HeadphoneSourceRegion = CloneRegion(HeadphoneSourceRegion);
                target.LineoutAudioSource = LineoutAudioSource;
                target.LineoutSourceRegion = CloneRegion(LineoutSourceRegion);
                target.Rs232DestinationRegion = CloneRegion(Rs232DestinationRegion);
            }
            return obj;
        }

        private static RxRegionSelection CloneRegion(RxRegionSelection region)
        {
            return region == null ? null : new RxRegionSelection { DisplayOutputId = region.DisplayOutputId, RegionId = region.RegionId };
        }

        private static RxRegionAudioPlaybackSelection CloneRegion(RxRegionAudioPlaybackSelection region)
        {
            return region == null ? null : new RxRegionAudioPlaybackSelection { DisplayOutputId = region.DisplayOutputId, RegionId = region.RegionId, AudioPlayback = region.AudioPlayback };
        }
    }
}
