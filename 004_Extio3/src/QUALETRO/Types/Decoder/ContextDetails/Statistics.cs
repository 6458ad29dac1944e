using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types.Decoder.ContextDetails
{
    /// <summary>
    /// Statistics of a decoder.
    /// </summary>
    [DataContract, Serializable]
    public class Statistics
    {
        /// <summary>
        /// Load of the processor, from 0 to 1.
        /// </summary>
        [DataMember]
        public double CPUUsage { get; set; }

        /// <summary>
        /// Load of the video decoding, from 0 to 1.
        /// </summary>
        [DataMember]
        public double VideoDecoding { get; set; }

        /// <summary>
        /// True when the video decoding cannot keep up.
        /// </summary>
        [DataMember]
        public bool IsVideoDecodingOverloaded { get; set; }

        /// <summary>
        /// Load of the video processing, from 0 to 1.
        /// </summary>
        [DataMember]
        public double VideoProcessing { get; set; }

        /// <summary>
        /// True when the video processing cannot keep up.
        /// </summary>
        [DataMember]
        public bool IsVideoProcessingOverloaded { get; set; }

        /// <summary>
        /// Free memory of the processor, in bytes.
        /// </summary>
        [DataMember]
        public ulong FreeBytesForCPU { get; set; }

        /// <summary>
        /// Free low video memory, in bytes.
        /// </summary>
        [DataMember]
        public ulong FreeBytesInLocalPhysicalLow { get; set; }

        /// <summary>
        /// Free high video memory, in bytes.
        /// </summary>
        [DataMember]
        public ulong FreeBytesInLocalPhysicalHigh { get; set; }

        /// <summary>
        /// Free space on the disk, in bytes.
        /// </summary>
        [DataMember]
        public ulong FreeBytesOnDisk { get; set; }

        /// <summary>
        /// Temperatures, in degrees Celsius, by thermometer.
        /// </summary>
        [DataMember]
        public Dictionary<string, double> ThermometerTemperatures { get; set; }

        /// <summary>
        /// Time of the unit, in UTC.
        /// </summary>
        [DataMember]
        public DateTimeOffset UtcTime { get; set; }

        /// <summary>
        /// Offset of the unit's time zone from UTC.
        /// </summary>
        [DataMember]
        public TimeSpan UtcOffset { get; set; }

        /// <summary>
        /// Latency of each output, in milliseconds, by output index.
        /// </summary>
        [DataMember]
        public Dictionary<uint, uint> Latencies { get; set; }

        /// <summary>
        /// State of the fixed latency of each output, by output index.
        /// </summary>
        [DataMember]
        public Dictionary<uint, FixedLatencyStatus> FixedLatencyStatuses { get; set; }

        /// <summary>
        /// True when the failsafe file of the pipeline cannot be found.
        /// </summary>
        [DataMember]
        public bool IsFailsafeMissing { get; set; }

        /// <summary>
        /// True when the emergency notification does not fit on the screen.
        /// </summary>
        [DataMember]
        public bool IsTextLineCropped { get; set; }

        [DataMember]
        public bool IsSourceSlowerThanRealtime { get; set; }

        [DataMember]
        public List<string> RefusedKSVLinkStreamUris { get; set; }
    }
}
