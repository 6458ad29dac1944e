using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A size in pixels.
    /// </summary>
    [DataContract, Serializable]
    public class Size
    {
    }
}
