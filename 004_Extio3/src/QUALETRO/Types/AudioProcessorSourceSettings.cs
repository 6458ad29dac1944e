using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an audio source of an audio/video processor.
    /// </summary>
    [DataContract, Serializable]
    public class AudioProcessorSourceSettings : ModuleSettings
    {
    }
}
