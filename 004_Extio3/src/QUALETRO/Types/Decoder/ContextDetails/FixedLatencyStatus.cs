using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Fixed latency state of a decoder output.
    /// </summary>
    [DataContract, Serializable]
    public class FixedLatencyStatus
    {
        /// <summary>
        /// Whether the fixed latency is applied, and why not.
        /// </summary>
        [DataMember]
        public Types.FixedLatencyStatusType StatusType { get; set; }

        /// <summary>
        /// The fixed latency, in microseconds.
        /// </summary>
        [DataMember]
        public uint FixedLatencyUsec { get; set; }

        /// <summary>
        /// Lowest latency the output can be given, in microseconds.
        /// </summary>
        [DataMember]
        public uint MinLatencyUsec { get; set; }

        /// <summary>
        /// Highest latency the output can be given, in microseconds.
        /// </summary>
        [DataMember]
        public uint MaxLatencyUsec { get; set; }

        /// <summary>
        /// The values of <see cref="StatusType"/>, as <c>FixedLatencyStatus.Type.Ok</c> and so on.
        /// </summary>
        public static class Type
        {
            public const Types.FixedLatencyStatusType None = Types.FixedLatencyStatusType.None;
            public const Types.FixedLatencyStatusType Ok = Types.FixedLatencyStatusType.Ok;
            public const Types.FixedLatencyStatusType Unsupported = Types.FixedLatencyStatusType.Unsupported;
            public const Types.FixedLatencyStatusType UnsupportedConfiguration = Types.FixedLatencyStatusType.UnsupportedConfiguration;
        }
    }
}
