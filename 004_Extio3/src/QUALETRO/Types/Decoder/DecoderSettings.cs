using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// Settings of a decoder module.
    /// </summary>
    [DataContract, Serializable]
    public class DecoderSettings : ModuleSettings
    {

    }
}
