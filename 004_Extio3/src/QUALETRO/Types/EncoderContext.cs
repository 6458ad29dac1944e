using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Everything read from an encoder unit: its information, settings and dynamic settings. It
    /// travels in a unit snapshot as an <see cref="Extio3.Types.Context"/>. (Named apart from
    /// <see cref="Decoder.Context"/> so that code importing both namespaces can name either.)
    /// </summary>
    [DataContract, Serializable]
    public class EncoderContext : Extio3.Types.Context
    {
        /// <summary>
        /// Information of the encoder.
        /// </summary>
        [DataMember]
        public Information Info { get; set; }

        /// <summary>
        /// Settings of the encoder.
        /// </summary>
        [DataMember]
        public Settings Settings { get; set; }

        /// <summary>
        /// Settings of the encoder that apply at once.
        /// </summary>
        [DataMember]
        public DynamicSettings DynamicSettings { get; set; }
    }
}
