using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A rectangle in relative coordinates.
    /// </summary>
    [DataContract, Serializable]
    public class RectangleDouble
    {
    }
}
