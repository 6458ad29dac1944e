using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A color with its alpha, red, green and blue components.
    /// </summary>
    [DataContract, Serializable]
    public class ArgbPixel
    {
    }
}
