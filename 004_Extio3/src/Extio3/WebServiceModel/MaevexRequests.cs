using System;
using System.Runtime.Serialization;
using ServiceStack;
using Maevex.Types;

namespace Extio3.WebServiceModel
{
    //Maevex requests: context and settings of the Maevex encoders and decoders.

    /// <summary>
    /// Retrieves the context of a Maevex encoder or decoder: the same request as
    /// <see cref="RetrieveContext"/>, read with the Maevex context type.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/context", "GET", Summary = "Retrieves the context of the Maevex unit.")]
    public class RetrieveMaevexContext : IReturn<RetrieveMaevexContextResponse>
    {
    }

    [Api("Response to the RetrieveMaevexContext request.")]
    [DataContract]
    [Serializable]
    public class RetrieveMaevexContextResponse
    {
        [ApiMember(Name = nameof(Context), Description = "Unit context.", IsRequired = true)]
        [DataMember]
        public ContextData Context { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Applies new settings to a Maevex decoder.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/maevex/settings/decoder", "PUT", Summary = "Updates the settings of the Maevex decoder.")]
    public class UpdateMaevexDecoderSettingsRequest : IReturn<UpdateMaevexSettingsResponse>
    {
        [ApiMember(Name = nameof(Settings), Description = "The new settings.", IsRequired = true)]
        [DataMember]
        public DecoderSettingsData Settings { get; set; }

        [ApiMember(Name = nameof(ExtraData), Description = "Data applied with the settings that is not part of them (e.g. credentials).", IsRequired = false)]
        [DataMember]
        public DeviceSettingsExtraData ExtraData { get; set; }
    }

    /// <summary>
    /// Applies new settings to a Maevex encoder.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/maevex/settings/encoder", "PUT", Summary = "Updates the settings of the Maevex encoder.")]
    public class UpdateMaevexEncoderSettingsRequest : IReturn<UpdateMaevexSettingsResponse>
    {
        [ApiMember(Name = nameof(Settings), Description = "The new settings.", IsRequired = true)]
        [DataMember]
        public EncoderSettingsData Settings { get; set; }

        [ApiMember(Name = nameof(ExtraData), Description = "Data applied with the settings that is not part of them (e.g. credentials).", IsRequired = false)]
        [DataMember]
        public DeviceSettingsExtraData ExtraData { get; set; }
    }

    [Api("Response to the Maevex settings requests.")]
    [DataContract]
    [Serializable]
    public class UpdateMaevexSettingsResponse
    {
        /// <summary>
        /// One result per part of the settings the unit applied.
        /// </summary>
        [ApiMember(Name = nameof(Results), Description = "Results of the operation.", IsRequired = true)]
        [DataMember]
        public ResultCollection Results { get; set; }

        /// <summary>
        /// The unit's context once the settings are applied.
        /// </summary>
        [ApiMember(Name = nameof(Context), Description = "Unit context.", IsRequired = false)]
        [DataMember]
        public ContextData Context { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
