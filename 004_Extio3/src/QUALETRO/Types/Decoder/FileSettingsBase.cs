using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings common to every file reader.
    /// </summary>
    [DataContract, Serializable]
    public abstract class FileSettingsBase : ModuleSettings
    {
        /// <summary>
        /// The name the file is shown with.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Path of the file on its storage.
        /// </summary>
        [DataMember]
        public string FilePath { get; set; }

        /// <summary>
        /// True to play the file once; false to play it again and again.
        /// </summary>
        [DataMember]
        public bool NoLoop { get; set; }

        /// <summary>
        /// The scheme of the addresses of the files of the storage.
        /// </summary>
        internal abstract string Scheme { get; }
    }
}
