using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a local video output module.
    /// </summary>
    [DataContract, Serializable]
    public class LocalVideoOutSettings
    {
    }
}
