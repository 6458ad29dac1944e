using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An audio source feeding an audio/video processor: the audio capture that feeds it.
    /// </summary>
    [DataContract, Serializable]
    public class AudioProcessorSource : Module<AudioProcessorSourceSettings>
    {
        /// <summary>
        /// The module that feeds this one, or null.
        /// </summary>
        public IModule In
        {
            get { return InModules.Count > 0 ? InModules[0] : null; }
        }

        internal override bool RequiresInput
        {
            get { return true; }
        }

        internal override bool RequiresOutput
        {
            get { return true; }
        }
    }
}
