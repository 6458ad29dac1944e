using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// The modules of an encoder (captures, processors, streamers, recorders) and how they are connected.
    /// </summary>
    [DataContract, Serializable]
    public class Pipeline
    {
    }
}
