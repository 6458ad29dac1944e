using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An audio capture module: the audio of one video input of the unit.
    /// </summary>
    [DataContract, Serializable]
    public class AudioCapture : Module<AudioCaptureSettings>
    {
        internal override int MaxInputs
        {
            get { return 0; }
        }
    }
}
