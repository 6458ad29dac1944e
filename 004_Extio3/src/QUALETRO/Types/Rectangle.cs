using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A rectangle in pixels.
    /// </summary>
    [DataContract, Serializable]
    public class Rectangle
    {
    }
}
