using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// The content of an image file, such as the thumbnail preview of an input of a transmitter.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "The content of an image file.")]
    public class ImageFileContent
    {
        /// <summary>
        /// Media type of the content, such as "image/png".
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(MediaType), Description = "Media type of the content, such as \"image/png\".", IsRequired = true)]
        public string MediaType { get; set; }

        /// <summary>
        /// The bytes of the file. May be null when only the revision is sent.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Content), Description = "The bytes of the file.", IsRequired = false)]
        public byte[] Content { get; set; }

        /// <summary>
        /// Revision of the image; a newer image has a higher revision (see
        /// <see cref="TxInformation.ThumbnailRevisionByInput"/>).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Revision), Description = "Revision of the image; a newer image has a higher revision.", IsRequired = true)]
        public ulong Revision { get; set; }
    }
}
