using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A local audio output module: plays the decoder that feeds it on one audio output of the unit.
    /// </summary>
    [DataContract, Serializable]
    public class LocalAudioOut : Module<LocalAudioOutSettings>
    {
        internal override bool RequiresInput
        {
            get { return true; }
        }
    }
}
