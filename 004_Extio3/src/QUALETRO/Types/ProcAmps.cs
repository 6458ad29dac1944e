using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Picture adjustments of a video input: brightness, contrast, hue and saturation.
    /// </summary>
    [DataContract, Serializable]
    public class ProcAmps
    {
    }
}
