using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A module that plays a file from the storage of its settings.
    /// </summary>
    [DataContract, Serializable]
    public class FileReader<T> : Module<T>, IStreamContent where T : FileSettingsBase, new()
    {
        /// <inheritdoc/>
        public string FriendlyName
        {
            get { return Settings?.FriendlyName; }
            set { Settings.FriendlyName = value; }
        }

        /// <summary>
        /// The address of the file: the scheme of its storage and its path.
        /// </summary>
        public Uri Uri
        {
            get { return Settings == null ? null : StreamUri.FromFilePath(Settings.Scheme, Settings.FilePath); }
        }

        /// <inheritdoc/>
        public Uri PrettyUri
        {
            get { return Uri; }
        }

        internal override int MaxInputs
        {
            get { return 0; }
        }

        internal override bool RequiresOutput
        {
            get { return true; }
        }
    }
}
