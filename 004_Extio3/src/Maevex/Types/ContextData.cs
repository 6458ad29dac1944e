using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Everything read from a unit.
    /// </summary>
    [DataContract, Serializable]
    public class ContextData
    {
    }
}
