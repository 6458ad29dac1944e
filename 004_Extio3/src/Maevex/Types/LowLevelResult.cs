using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// A result with the error code the unit itself reported.
    /// </summary>
    [DataContract, Serializable]
    public class LowLevelResult : Result
    {
    }
}
