using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an MPEG-2 transport stream streamer.
    /// </summary>
    [DataContract, Serializable]
    public class MPEG2TSSettings
    {
    }
}
