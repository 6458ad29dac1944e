using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// A decoded stream and its information.
    /// </summary>
    [DataContract, Serializable]
    public class DecodeStreamInfoPair
    {
    }
}
