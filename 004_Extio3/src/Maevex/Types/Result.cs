using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The outcome of an operation on a unit.
    /// </summary>
    [DataContract, Serializable]
    public class Result
    {
    }
}
