using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A source of a video processor: where and how a capture is placed in its picture.
    /// </summary>
    [DataContract, Serializable]
    public class VideoProcessorSource
    {
    }
}
