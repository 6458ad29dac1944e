using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a video layout module.
    /// </summary>
    [DataContract, Serializable]
    public class VideoLayoutSettings : ModuleSettings
    {

        /// <summary>
        /// True to set the outputs to the resolution of the source when they can show it.
        /// </summary>
        [DataMember]
        public bool MatchSourceResolutionWhenPossible { get; set; }
    }
}
