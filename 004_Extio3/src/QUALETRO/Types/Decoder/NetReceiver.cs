using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// A module that receives a stream from the network.
    /// </summary>
    [DataContract, Serializable]
    public class NetReceiver<T>
    {
    }
}
