using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A microphone capture module of a pipeline.
    /// </summary>
    [DataContract, Serializable]
    public class MicrophoneCapture : Module<MicrophoneCaptureSettings>
    {
        internal override int MaxInputs
        {
            get { return 0; }
        }
    }
}
