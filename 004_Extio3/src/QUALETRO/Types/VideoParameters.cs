using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A video mode an output supports, with its properties.
    /// </summary>
    [DataContract, Serializable]
    public class VideoParameters
    {
    }
}
