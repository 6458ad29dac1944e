using System;
using System.Runtime.Serialization;

namespace Maevex.Types
{
    /// <summary>
    /// A decoded stream's state and its information.
    /// </summary>
    [DataContract, Serializable]
    public class DecodeStreamInfoPair
    {
        [DataMember]
        public DecodeStreamState State { get; set; }

        [DataMember]
        public DecodeStreamInformation Information { get; set; }
    }
}
