using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Everything read from a decoder unit: its information, settings and statistics.
    /// </summary>
    [DataContract, Serializable]
    public class Context
    {
    }
}
