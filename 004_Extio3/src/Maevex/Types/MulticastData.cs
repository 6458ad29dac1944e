using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// Where an encoder multicasts its stream.
    /// </summary>
    [DataContract, Serializable]
    public class MulticastData
    {
        [DataMember]
        public string MulticastIPAddress { get; set; }

        [DataMember]
        public int MulticastTimeToLive { get; set; }
    }
}
