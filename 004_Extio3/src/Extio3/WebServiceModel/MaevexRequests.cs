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

namespace Extio3.WebServiceModel
{
    /// <summary>
    /// Sets the clock of a Maevex encoder or decoder.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/maevex/time", "PUT", Summary = "Sets the date and time of the Maevex unit.")]
    public class UpdateMaevexTimeRequest : IReturn<MaevexResultResponse>
    {
        [ApiMember(Name = nameof(Time), Description = "The new date and time.", IsRequired = true)]
        [DataMember]
        public SystemTime Time { get; set; }
    }

    /// <summary>
    /// Uploads one part of the fail-safe media file of a Maevex decoder; the parts follow each
    /// other from offset 0, and the file is taken once the part that ends at TotalSize arrived.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/maevex/failsafe", "POST", Summary = "Uploads a part of the fail-safe media file of the Maevex decoder.")]
    public class UploadMaevexFailsafeFilePartRequest : IReturn<MaevexResultResponse>
    {
        [ApiMember(Name = nameof(FileName), Description = "Name of the media file.", IsRequired = true)]
        [DataMember]
        public string FileName { get; set; }

        [ApiMember(Name = nameof(Offset), Description = "Position of this part in the file.", IsRequired = true)]
        [DataMember]
        public long Offset { get; set; }

        [ApiMember(Name = nameof(TotalSize), Description = "Size of the whole file.", IsRequired = true)]
        [DataMember]
        public long TotalSize { get; set; }

        [ApiMember(Name = nameof(Data), Description = "The bytes of this part.", IsRequired = true)]
        [DataMember]
        public byte[] Data { get; set; }
    }

    [Api("Response to the Maevex requests that return a single result.")]
    [DataContract]
    [Serializable]
    public class MaevexResultResponse
    {
        [ApiMember(Name = nameof(Result), Description = "Result of the operation.", IsRequired = true)]
        [DataMember]
        public Result Result { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
