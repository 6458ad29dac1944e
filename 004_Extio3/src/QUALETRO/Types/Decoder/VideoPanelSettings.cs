using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a video panel module.
    /// </summary>
    [DataContract, Serializable]
    public class VideoPanelSettings
    {
    }
}
