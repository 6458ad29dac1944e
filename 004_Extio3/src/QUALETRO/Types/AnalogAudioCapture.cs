using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An analog audio capture module.
    /// </summary>
    [DataContract, Serializable]
    public class AnalogAudioCapture
    {
    }
}
