using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Utilities
{
    /// <summary>
    /// A media file kept in the local storage of a decoder.
    /// </summary>
    [DataContract, Serializable]
    public class MediaInformationLocalStorage
    {
        /// <summary>
        /// Where the file is: its URI on the unit.
        /// </summary>
        [DataMember]
        public Uri Uri { get; set; }

        /// <summary>
        /// Size of the file, in bytes.
        /// </summary>
        [DataMember]
        public long FileSize { get; set; }

        /// <summary>
        /// Indicates whether the file is complete (false while it is still being written).
        /// </summary>
        [DataMember]
        public bool IsComplete { get; set; }
    }
}
