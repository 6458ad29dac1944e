using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An encoder module of a pipeline: encodes what its processor makes and feeds streamers and recorders.
    /// </summary>
    [DataContract, Serializable]
    public class Encoder : Module<EncoderSettings>
    {
        /// <summary>
        /// The module that feeds this one, or null.
        /// </summary>
        public IModule In
        {
            get { return InModules.Count > 0 ? InModules[0] : null; }
        }

        /// <summary>
        /// The modules this one feeds.
        /// </summary>
        public IEnumerable<IModule> Outs
        {
            get { return OutModules; }
        }

        internal override bool RequiresInput
        {
            get { return true; }
        }
    }
}
