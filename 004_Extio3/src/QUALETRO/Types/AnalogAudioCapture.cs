using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An analog audio capture module: one analog audio input of the unit. Its port is numbered after the video inputs.
    /// </summary>
    [DataContract, Serializable]
    public class AnalogAudioCapture : Module<AnalogAudioCaptureSettings>
    {
        internal override int MaxInputs
        {
            get { return 0; }
        }
    }
}
