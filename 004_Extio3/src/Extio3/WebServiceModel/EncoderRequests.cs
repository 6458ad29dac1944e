using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.WebServiceModel
{
    //Encoder audio and storage requests: applied at once, outside of the settings.

    /// <summary>
    /// Mutes or unmutes an audio input (capture) of an encoder.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/encoder/audio/input/{PortIndex}/mute", "PUT", Summary = "Mutes or unmutes an audio input of the encoder.")]
    public class UpdateAudioInputMuteRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Bound from the {PortIndex} path segment; it names an audio input port.
        /// </summary>
        [ApiMember(Name = nameof(PortIndex), Description = "The audio input port index.", IsRequired = true)]
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// True to mute the input.
        /// </summary>
        [ApiMember(Name = nameof(Mute), Description = "Indicates whether the input is muted.", IsRequired = true)]
        [DataMember]
        public bool Mute { get; set; }
    }

    /// <summary>
    /// Sets the gain of an audio input (capture) of an encoder.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/encoder/audio/input/{PortIndex}/gain", "PUT", Summary = "Sets the gain of an audio input of the encoder.")]
    public class UpdateAudioInputGainRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Bound from the {PortIndex} path segment; it names an audio input port.
        /// </summary>
        [ApiMember(Name = nameof(PortIndex), Description = "The audio input port index.", IsRequired = true)]
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// The raw gain value, in the port's gain range.
        /// </summary>
        [ApiMember(Name = nameof(Gain), Description = "The gain, in the port's gain range.", IsRequired = true)]
        [DataMember]
        public int Gain { get; set; }
    }

    /// <summary>
    /// Mutes or unmutes an audio output (headphone) of an encoder.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/encoder/audio/output/{PortIndex}/mute", "PUT", Summary = "Mutes or unmutes an audio output of the encoder.")]
    public class UpdateAudioOutputMuteRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Bound from the {PortIndex} path segment; it names an audio output port.
        /// </summary>
        [ApiMember(Name = nameof(PortIndex), Description = "The audio output port index.", IsRequired = true)]
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// True to mute the output.
        /// </summary>
        [ApiMember(Name = nameof(Mute), Description = "Indicates whether the output is muted.", IsRequired = true)]
        [DataMember]
        public bool Mute { get; set; }
    }

    /// <summary>
    /// Sets the volume of an audio output (headphone) of an encoder.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/encoder/audio/output/{PortIndex}/volume", "PUT", Summary = "Sets the volume of an audio output of the encoder.")]
    public class UpdateAudioOutputVolumeRequest : IReturn<ResultResponse>
    {
        /// <summary>
        /// Bound from the {PortIndex} path segment; it names an audio output port.
        /// </summary>
        [ApiMember(Name = nameof(PortIndex), Description = "The audio output port index.", IsRequired = true)]
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// The raw volume value, in the port's volume range.
        /// </summary>
        [ApiMember(Name = nameof(Volume), Description = "The volume, in the port's volume range.", IsRequired = true)]
        [DataMember]
        public int Volume { get; set; }
    }

    /// <summary>
    /// Has the encoder unmount its removable (USB) recording drive so that it can be unplugged.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/encoder/storage/eject", "POST", Summary = "Ejects the removable drive of the encoder.")]
    public class EjectDriveRequest : IReturn<ResultResponse>
    {
    }
}
