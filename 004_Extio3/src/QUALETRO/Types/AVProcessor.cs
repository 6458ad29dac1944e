using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// An audio and video processor module: mixes its sources and encodes them.
    /// </summary>
    [DataContract, Serializable]
    public class AVProcessor
    {
    }
}
