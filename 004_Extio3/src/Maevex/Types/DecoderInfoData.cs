using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Information read from a decoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class DecoderInfoData
    {
    }
}
