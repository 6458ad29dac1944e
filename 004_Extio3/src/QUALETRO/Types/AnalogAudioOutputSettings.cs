using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an analog audio output module.
    /// </summary>
    [DataContract, Serializable]
    public class AnalogAudioOutputSettings : ModuleSettings
    {
    }
}
