using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Information read from an encoder unit.
    /// </summary>
    [DataContract, Serializable]
    public class EncoderInfoData
    {
    }
}
