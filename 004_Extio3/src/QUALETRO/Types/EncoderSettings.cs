using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an encoder module.
    /// </summary>
    [DataContract, Serializable]
    public class EncoderSettings
    {
    }
}
