using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Information of a decoder that does not change while it runs.
    /// </summary>
    [DataContract, Serializable]
    public class StaticInformation
    {
        /// <summary>
        /// Name of the product.
        /// </summary>
        [DataMember]
        public string ProductName { get; set; }

        /// <summary>
        /// The components the unit has.
        /// </summary>
        [DataMember]
        public UnitComponents Components { get; set; }

        /// <summary>
        /// Memory of the processor, in bytes.
        /// </summary>
        [DataMember]
        public ulong TotalBytesForCPU { get; set; }

        /// <summary>
        /// Low video memory, in bytes.
        /// </summary>
        [DataMember]
        public ulong TotalBytesInLocalPhysicalLow { get; set; }

        /// <summary>
        /// High video memory, in bytes.
        /// </summary>
        [DataMember]
        public ulong TotalBytesInLocalPhysicalHigh { get; set; }

        /// <summary>
        /// Size of the disk, in bytes.
        /// </summary>
        [DataMember]
        public ulong TotalBytesOnDisk { get; set; }
    }
}
