using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An analog audio output module (headphones): plays the audio capture that feeds it.
    /// </summary>
    [DataContract, Serializable]
    public class AnalogAudioOutput : Module<AnalogAudioOutputSettings>
    {
        /// <summary>
        /// The module that feeds this one, or null.
        /// </summary>
        public IModule In
        {
            get { return InModules.Count > 0 ? InModules[0] : null; }
        }

    }
}
