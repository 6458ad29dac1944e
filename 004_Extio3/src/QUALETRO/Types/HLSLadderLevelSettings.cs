using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// One level of an HLS ladder.
    /// </summary>
    [DataContract, Serializable]
    public class HLSLadderLevelSettings
    {
    }
}
