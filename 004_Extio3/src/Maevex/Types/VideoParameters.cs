using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Parameters of a video signal.
    /// </summary>
    [DataContract, Serializable]
    public class VideoParameters
    {
    }
}
