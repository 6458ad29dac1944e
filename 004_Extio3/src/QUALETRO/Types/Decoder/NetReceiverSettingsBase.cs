using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings common to every network receiver.
    /// </summary>
    [DataContract, Serializable]
    public abstract class NetReceiverSettingsBase : ModuleSettings
    {
        /// <summary>
        /// The name the stream is shown with.
        /// </summary>
        [DataMember]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Where the stream is received from.
        /// </summary>
        [DataMember]
        public Uri Uri { get; set; }
    }
}
