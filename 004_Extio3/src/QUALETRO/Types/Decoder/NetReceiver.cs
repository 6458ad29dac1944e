using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A module that receives a stream from the network with the protocol of its settings.
    /// </summary>
    [DataContract, Serializable]
    public class NetReceiver<T> : Module<T>, IStreamContent where T : NetReceiverSettingsBase, new()
    {
        /// <inheritdoc/>
        public string FriendlyName
        {
            get { return Settings?.FriendlyName; }
            set { Settings.FriendlyName = value; }
        }

        /// <inheritdoc/>
        public Uri Uri
        {
            get { return Settings?.Uri; }
        }

        /// <inheritdoc/>
        public Uri PrettyUri
        {
            get { return StreamUri.ToPrettyUri(Uri); }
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
