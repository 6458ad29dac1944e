using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A video layout module: puts together the panels that feed it and shows them on the local video outputs it feeds.
    /// </summary>
    [DataContract, Serializable]
    public class VideoLayout : Module<VideoLayoutSettings>
    {
        /// <summary>
        /// The modules the layout feeds: its local video outputs.
        /// </summary>
        public IEnumerable<IModule> Outs
        {
            get { return OutModules; }
        }

        internal override int MaxInputs
        {
            get { return int.MaxValue; }
        }
    }
}
