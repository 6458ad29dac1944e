using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A microphone capture module of a pipeline.
    /// </summary>
    [DataContract, Serializable]
    public class MicrophoneCapture
    {
    }
}
