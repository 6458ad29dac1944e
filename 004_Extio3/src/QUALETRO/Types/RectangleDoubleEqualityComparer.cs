using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Compares rectangles with a given precision.
    /// </summary>
    [DataContract, Serializable]
    public class RectangleDoubleEqualityComparer
    {
    }
}
