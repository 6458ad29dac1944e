using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An audio capture module: one audio input of the unit.
    /// </summary>
    [DataContract, Serializable]
    public class AudioCapture
    {
    }
}
