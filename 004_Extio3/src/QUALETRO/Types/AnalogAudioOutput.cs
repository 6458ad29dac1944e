using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An analog audio output module.
    /// </summary>
    [DataContract, Serializable]
    public class AnalogAudioOutput
    {
    }
}
