using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Video mode of an input or output: its frame size and frame rate.
    /// </summary>
    [DataContract, Serializable]
    public class VideoMode
    {
    }
}
