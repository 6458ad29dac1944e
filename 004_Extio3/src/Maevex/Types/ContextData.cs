using System;
using System.Runtime.Serialization;
using Extio3.Types;

namespace Maevex.Types
{
    /// <summary>
    /// Everything read from an encoder or decoder unit: its information and its settings. It
    /// travels in a unit snapshot as an <see cref="Extio3.Types.Context"/>.
    /// </summary>
    [DataContract, Serializable]
    [KnownType(typeof(EncoderInfoData)), KnownType(typeof(DecoderInfoData))]
    [KnownType(typeof(EncoderSettingsData)), KnownType(typeof(DecoderSettingsData))]
    public class ContextData : Context
    {
        /// <summary>
        /// Information of the unit: an <see cref="EncoderInfoData"/> or a <see cref="DecoderInfoData"/>.
        /// </summary>
        [DataMember]
        public object Info { get; set; }

        /// <summary>
        /// Settings of the unit: an <see cref="EncoderSettingsData"/> or a <see cref="DecoderSettingsData"/>.
        /// </summary>
        [DataMember]
        public SettingsData Settings { get; set; }
    }
}
