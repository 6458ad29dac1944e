using System;
using System.Runtime.Serialization;

namespace Garvevik.Types
{
    /// <summary>
    /// State of a network link.
    /// </summary>
    [DataContract, Serializable]
    public class NetworkStatus
    {
    }
}
