using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An audio source feeding an audio/video processor.
    /// </summary>
    [DataContract, Serializable]
    public class AudioProcessorSource
    {
    }
}
