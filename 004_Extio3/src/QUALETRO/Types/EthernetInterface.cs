using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Settings of an Ethernet interface of a unit.
    /// </summary>
    [DataContract, Serializable]
    public class EthernetInterface
    {
    }
}
