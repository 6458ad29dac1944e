using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// The results of several operations.
    /// </summary>
    [DataContract, Serializable]
    public class ResultCollection
    {
    }
}
