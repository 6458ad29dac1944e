using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.WebServiceModel
{
    //Decoder requests: context, settings and the files of the decoder's local storage.

    /// <summary>
    /// Retrieves the context of a decoder: the same request as <see cref="RetrieveContext"/>,
    /// read with the decoder's context type.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/context", "GET", Summary = "Retrieves the context of the decoder.")]
    public class RetrieveDecoderContext : IReturn<RetrieveDecoderContextResponse>
    {
    }

    [Api("Response to the RetrieveDecoderContext request.")]
    [DataContract]
    [Serializable]
    public class RetrieveDecoderContextResponse
    {
        /// <summary>
        /// The decoder's context.
        /// </summary>
        [ApiMember(Name = nameof(Context), Description = "Decoder context.", IsRequired = true)]
        [DataMember]
        public QUALETRO.Types.Decoder.Context Context { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Applies new settings to a decoder. The marks are those of the context the settings were
    /// edited from, so that the decoder can tell a change made meanwhile by someone else.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/decoder/settings", "PUT", Summary = "Updates the settings of the decoder.")]
    public class UpdateDecoderSettingsRequest : IReturn<UpdateDecoderSettingsResponse>
    {
        [ApiMember(Name = nameof(Settings), Description = "The new settings.", IsRequired = true)]
        [DataMember]
        public QUALETRO.Types.Settings Settings { get; set; }

        [ApiMember(Name = nameof(MarkMap), Description = "The marks of the context the settings were edited from, by section name.", IsRequired = false)]
        [DataMember]
        public Dictionary<string, ulong> MarkMap { get; set; }

        /// <summary>
        /// Credentials of the streams and network folders that require them; null leaves the
        /// decoder's credentials unchanged.
        /// </summary>
        [ApiMember(Name = nameof(StreamCredentials), Description = "Credentials of the sources that require them.", IsRequired = false)]
        [DataMember]
        public Dictionary<string, KVMClient.Credentials> StreamCredentials { get; set; }
    }

    [Api("Response to the UpdateDecoderSettingsRequest.")]
    [DataContract]
    [Serializable]
    public class UpdateDecoderSettingsResponse
    {
        [ApiMember(Name = nameof(Result), Description = "Result of the operation.", IsRequired = true)]
        [DataMember]
        public Types.Result Result { get; set; }

        /// <summary>
        /// The decoder's context once the settings are applied.
        /// </summary>
        [ApiMember(Name = nameof(Context), Description = "Decoder context.", IsRequired = false)]
        [DataMember]
        public QUALETRO.Types.Decoder.Context Context { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Writes one part of a file of the decoder's local storage; the file is created by the part
    /// at offset 0 and grows with each following part.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/decoder/storage/upload", "POST", Summary = "Writes a part of a file of the local storage.")]
    public class UploadLocalFilePartRequest : IReturn<LocalFilePartResponse>
    {
        [ApiMember(Name = nameof(FilePath), Description = "Path of the file in the local storage.", IsRequired = true)]
        [DataMember]
        public string FilePath { get; set; }

        [ApiMember(Name = nameof(Offset), Description = "Position of the part in the file.", IsRequired = true)]
        [DataMember]
        public long Offset { get; set; }

        [ApiMember(Name = nameof(TotalSize), Description = "Size of the whole file.", IsRequired = true)]
        [DataMember]
        public long TotalSize { get; set; }

        [ApiMember(Name = nameof(Data), Description = "The bytes of the part.", IsRequired = true)]
        [DataMember]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Reads one part of a file of the decoder's local storage.
    /// </summary>
    [DataContract]
    [Serializable]
    [Route("/api/decoder/storage/download", "GET", Summary = "Reads a part of a file of the local storage.")]
    public class DownloadLocalFilePartRequest : IReturn<LocalFilePartResponse>
    {
        [ApiMember(Name = nameof(FilePath), Description = "Path of the file in the local storage.", IsRequired = true)]
        [DataMember]
        public string FilePath { get; set; }

        [ApiMember(Name = nameof(Offset), Description = "Position of the part in the file.", IsRequired = true)]
        [DataMember]
        public long Offset { get; set; }

        [ApiMember(Name = nameof(Length), Description = "Largest number of bytes to read.", IsRequired = true)]
        [DataMember]
        public long Length { get; set; }
    }

    [Api("Response to the local storage file part requests.")]
    [DataContract]
    [Serializable]
    public class LocalFilePartResponse
    {
        [ApiMember(Name = nameof(Result), Description = "Result of the operation.", IsRequired = true)]
        [DataMember]
        public Types.Result Result { get; set; }

        /// <summary>
        /// The bytes read (download); null for an upload.
        /// </summary>
        [ApiMember(Name = nameof(Data), Description = "The bytes read.", IsRequired = false)]
        [DataMember]
        public byte[] Data { get; set; }

        /// <summary>
        /// The size of the whole file in the local storage.
        /// </summary>
        [ApiMember(Name = nameof(TotalSize), Description = "Size of the whole file.", IsRequired = true)]
        [DataMember]
        public long TotalSize { get; set; }

        [ApiMember(Name = nameof(ResponseStatus), Description = "Status of the response.", IsRequired = true)]
        [DataMember]
        public ResponseStatus ResponseStatus { get; set; }
    }
}
