using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An encoder module of a pipeline.
    /// </summary>
    [DataContract, Serializable]
    public class Encoder
    {
    }
}
