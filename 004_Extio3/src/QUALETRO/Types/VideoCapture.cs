using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A video capture module: one video input of the unit.
    /// </summary>
    [DataContract, Serializable]
    public class VideoCapture : Module<VideoCaptureSettings>
    {
        internal override int MaxInputs
        {
            get { return 0; }
        }
    }
}
