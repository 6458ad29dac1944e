using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Statistics taken at one moment. The part of the other device kind is null.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Statistics taken at one moment.")]
    public class StatisticSample
    {
        /// <summary>
        /// Mark of the sample; a newer sample has a higher mark.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Mark), Description = "Mark of the sample; a newer sample has a higher mark.", IsRequired = true)]
        public long Mark { get; set; }

        /// <summary>
        /// Statistics common to receivers and transmitters.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(CommonStatistics), Description = "Statistics common to receivers and transmitters.", IsRequired = false)]
        public CommonStatistics CommonStatistics { get; set; }

        /// <summary>
        /// Statistics specific to the receiver. Null for a transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RxStatistics), Description = "Statistics specific to the receiver. Null for a transmitter.", IsRequired = false)]
        public RxStatistics RxStatistics { get; set; }

        /// <summary>
        /// Statistics specific to the transmitter. Null for a receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TxStatistics), Description = "Statistics specific to the transmitter. Null for a receiver.", IsRequired = false)]
        public TxStatistics TxStatistics { get; set; }
    }

    /// <summary>
    /// Statistics common to receivers and transmitters.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Statistics common to receivers and transmitters.")]
    public class CommonStatistics
    {
        /// <summary>
        /// Load of the processes of the unit, in percent.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ProcessUsage), Description = "Load of the processes of the unit, in percent.", IsRequired = true)]
        public float ProcessUsage { get; set; }

        /// <summary>
        /// Load of the processor, in percent.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(CpuUsage), Description = "Load of the processor, in percent.", IsRequired = true)]
        public float CpuUsage { get; set; }

        /// <summary>
        /// Readings of the temperature sensors. May be null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Thermometers), Description = "Readings of the temperature sensors.", IsRequired = false, AllowMultiple = true)]
        public List<Thermometer> Thermometers { get; set; }
    }

    /// <summary>
    /// Reading of one temperature sensor.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Reading of one temperature sensor.")]
    public class Thermometer
    {
        /// <summary>
        /// Name of the sensor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Name), Description = "Name of the sensor.", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Temperature, in degrees Celsius.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Temperature), Description = "Temperature, in degrees Celsius.", IsRequired = true)]
        public double Temperature { get; set; }
    }

    /// <summary>
    /// Statistics specific to a receiver.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Statistics specific to a receiver.")]
    public class RxStatistics
    {
        /// <summary>
        /// Statistics of the streams shown, by output and region.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OutputsStatisticsByRegion), Description = "Statistics of the streams shown, by output and region.", IsRequired = true)]
        public Dictionary<OutputRegionIndex, OutputStreamStatistics> OutputsStatisticsByRegion { get; set; } = new Dictionary<OutputRegionIndex, OutputStreamStatistics>();

        /// <summary>
        /// Statistics of the streams received on the inputs (back channel), by input port index.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InputsStatisticsByPortIndex), Description = "Statistics of the inputs, by port index.", IsRequired = true)]
        public Dictionary<int, VideoInputStatistics> InputsStatisticsByPortIndex { get; set; } = new Dictionary<int, VideoInputStatistics>();

        /// <summary>
        /// Latency of each output, in microseconds, by output port index. A sample may hold only
        /// the latencies measured since the previous one.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(LatencyByPortIndex), Description = "Latency of each output, in microseconds, by port index.", IsRequired = true)]
        public Dictionary<int, ulong> LatencyByPortIndex { get; set; } = new Dictionary<int, ulong>();
    }

    /// <summary>
    /// Statistics specific to a transmitter.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Statistics specific to a transmitter.")]
    public class TxStatistics
    {
        /// <summary>
        /// Statistics of the streams sent, by output and region (region 0).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OutputsStatisticsByRegion), Description = "Statistics of the streams sent, by output and region.", IsRequired = true)]
        public Dictionary<OutputRegionIndex, OutputStreamStatistics> OutputsStatisticsByRegion { get; set; } = new Dictionary<OutputRegionIndex, OutputStreamStatistics>();

        /// <summary>
        /// Statistics of the encoded inputs, by input port index.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InputsStatisticsByPortIndex), Description = "Statistics of the inputs, by port index.", IsRequired = true)]
        public Dictionary<int, VideoInputStatistics> InputsStatisticsByPortIndex { get; set; } = new Dictionary<int, VideoInputStatistics>();
    }

    /// <summary>
    /// Counters of a video stream since it started; rates come from the differences between two
    /// samples.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Counters of a video stream since it started.")]
    public class VideoInputStatistics
    {
        /// <summary>
        /// Time the stream has been running, in microseconds.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Duration), Description = "Time the stream has been running, in microseconds.", IsRequired = true)]
        public ulong Duration { get; set; }

        /// <summary>
        /// Frames encoded (or decoded) so far.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FramesEncoded), Description = "Frames encoded so far.", IsRequired = true)]
        public ulong FramesEncoded { get; set; }

        /// <summary>
        /// Bytes encoded (or decoded) so far.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(BytesEncoded), Description = "Bytes encoded so far.", IsRequired = true)]
        public ulong BytesEncoded { get; set; }
    }

    /// <summary>
    /// Statistics of one stream of an output.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Statistics of one stream of an output.")]
    public class OutputStreamStatistics
    {
        /// <summary>
        /// Counters of the stream.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Statistics), Description = "Counters of the stream.", IsRequired = true)]
        public VideoInputStatistics Statistics { get; set; }

        /// <summary>
        /// Indicates whether the stream is the master stream of the output (the one whose
        /// latency is measured).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsMasterStream), Description = "Indicates whether the stream is the master stream of the output.", IsRequired = true)]
        public bool IsMasterStream { get; set; }
    }

    /// <summary>
    /// Identifies a region of an output: the key of the output statistics.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A region of an output.")]
    public class OutputRegionIndex : IEquatable<OutputRegionIndex>
    {
        /// <summary>
        /// Zero-based index of the output port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(OutputIndex), Description = "Zero-based index of the output port.", IsRequired = true)]
        public uint OutputIndex { get; set; }

        /// <summary>
        /// Zero-based index of the region in the layout of the output.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RegionIndex), Description = "Zero-based index of the region.", IsRequired = true)]
        public uint RegionIndex { get; set; }

        /// <inheritdoc />
        public bool Equals(OutputRegionIndex other)
        {
            return !ReferenceEquals(other, null) && OutputIndex == other.OutputIndex && RegionIndex == other.RegionIndex;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as OutputRegionIndex);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return (int)((OutputIndex * 397) ^ RegionIndex);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return OutputIndex + "." + RegionIndex;
        }
    }
}
