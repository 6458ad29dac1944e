using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A size in relative units.
    /// </summary>
    [DataContract, Serializable]
    public class SizeDouble
    {
    }
}
