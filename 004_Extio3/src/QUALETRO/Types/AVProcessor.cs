using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An audio and video processor module: mixes the video and audio processor sources that feed it into one picture and sound, which feeds its encoders.
    /// </summary>
    [DataContract, Serializable]
    public class AVProcessor : Module<AVProcessorSettings>
    {
        /// <summary>
        /// The modules that feed this one.
        /// </summary>
        public IEnumerable<IModule> Ins
        {
            get { return InModules; }
        }

        /// <summary>
        /// The modules this one feeds.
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
