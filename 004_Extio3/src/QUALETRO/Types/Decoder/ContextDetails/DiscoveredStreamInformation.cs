using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// A stream a decoder found on the network.
    /// </summary>
    [DataContract, Serializable]
    public class DiscoveredStreamInformation
    {
    }
}
