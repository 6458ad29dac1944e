using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A streamer module of a pipeline, with the settings of its protocol.
    /// </summary>
    [DataContract, Serializable]
    public class Streamer<T>
    {
    }
}
