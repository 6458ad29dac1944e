using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// An audio output module of a decoder.
    /// </summary>
    [DataContract, Serializable]
    public class LocalAudioOut
    {
    }
}
