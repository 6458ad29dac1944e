using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a local audio output module.
    /// </summary>
    [DataContract, Serializable]
    public class LocalAudioOutSettings
    {
    }
}
