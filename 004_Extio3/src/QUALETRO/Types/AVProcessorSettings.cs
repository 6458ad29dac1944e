using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an audio/video processor module.
    /// </summary>
    [DataContract, Serializable]
    public class AVProcessorSettings
    {
    }
}
