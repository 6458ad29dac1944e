using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.WebServiceModel
{
    //Encoder requests: context and settings.

    /// <summary>
    /// Retrieves the context of an encoder: the same request as <see cref="RetrieveContext"/>,
    /// read with the encoder's context type.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/context", "GET", Summary = "Retrieves the context of the encoder.")]
    public class RetrieveEncoderContext : IReturn<RetrieveEncoderContextResponse>
    {
    }

    [Api("Response to the RetrieveEncoderContext request.")]
    [DataContract]
    [Serializable]
    public class RetrieveEncoderContextResponse
    {
        [ApiMember(Name = nameof(Context), Description = "Encoder context.", IsRequired = true)]
        [DataMember]
        public QUALETRO.Types.EncoderContext Context { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Applies new settings to an encoder, with the changes to the credentials of the network
    /// folders its recorders write to.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/encoder/settings", "PUT", Summary = "Updates the settings of the encoder.")]
    public class UpdateEncoderSettingsRequest : IReturn<UpdateEncoderSettingsResponse>
    {
        [ApiMember(Name = nameof(Settings), Description = "The new settings.", IsRequired = true)]
        [DataMember]
        public QUALETRO.Types.Settings Settings { get; set; }

        /// <summary>
        /// Changes to the credentials of network folders; null leaves them all unchanged.
        /// </summary>
        [ApiMember(Name = nameof(NetworkCredentials), Description = "Changes to the credentials of network folders.", IsRequired = false)]
        [DataMember]
        public List<NetworkFolderCredentials> NetworkCredentials { get; set; }
    }

    /// <summary>
    /// The credentials of one network folder: set (empty user name when none are needed) or
    /// removed.
    /// </summary>
    [DataContract]
    [Serializable]
    public class NetworkFolderCredentials
    {
        [ApiMember(Name = nameof(NetworkPath), Description = "Path of the network folder.", IsRequired = true)]
        [DataMember]
        public string NetworkPath { get; set; }

        [ApiMember(Name = nameof(UserName), Description = "User name; empty when none is needed.", IsRequired = false)]
        [DataMember]
        public string UserName { get; set; }

        [ApiMember(Name = nameof(Password), Description = "Password.", IsRequired = false)]
        [DataMember]
        public string Password { get; set; }

        [ApiMember(Name = nameof(Remove), Description = "True to forget the folder's credentials.", IsRequired = false)]
        [DataMember]
        public bool Remove { get; set; }
    }

    [Api("Response to the UpdateEncoderSettingsRequest.")]
    [DataContract]
    [Serializable]
    public class UpdateEncoderSettingsResponse
    {
        [ApiMember(Name = nameof(Result), Description = "Result of the operation.", IsRequired = true)]
        [DataMember]
        public Types.Result Result { get; set; }

        /// <summary>
        /// The encoder's context once the settings are applied.
        /// </summary>
        [ApiMember(Name = nameof(Context), Description = "Encoder context.", IsRequired = false)]
        [DataMember]
        public QUALETRO.Types.EncoderContext Context { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
