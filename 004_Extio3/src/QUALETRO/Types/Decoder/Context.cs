using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using QUALETRO.Types.Decoder.ContextDetails;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Everything read from a decoder unit: its information, settings and statistics. It travels in
    /// a unit snapshot as an <see cref="Extio3.Types.Context"/>.
    /// </summary>
    [DataContract, Serializable]
    public class Context : Extio3.Types.Context
    {
        /// <summary>
        /// Marks of the parts of the context, by key (e.g. "General.BootKey",
        /// "Info.StaticInformationKey", "StatisticsKey"). A mark grows when its part changes.
        /// </summary>
        [DataMember]
        public Dictionary<string, ulong> MarkMap { get; set; } = new Dictionary<string, ulong>();

        /// <summary>
        /// Information of the decoder.
        /// </summary>
        [DataMember]
        public DecoderInformation Info { get; set; }

        /// <summary>
        /// Settings of the decoder.
        /// </summary>
        [DataMember]
        public new Settings Settings { get; set; }

        /// <summary>
        /// Statistics of the decoder.
        /// </summary>
        [DataMember(Name = "DecoderStatistics")]
        public new Statistics Statistics { get; set; }

        /// <summary>
        /// The mark of the part of the context named <paramref name="key"/>, or null when the
        /// context has none.
        /// </summary>
        /// <param name="key">Key of the part, as in <see cref="MarkMap"/>.</param>
        public ulong? GetMark(string key)
        {
            ulong mark;
            if (key != null && MarkMap != null && MarkMap.TryGetValue(key, out mark))
            {
                return mark;
            }
            return null;
        }
    }
}
