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
    }

    /// <summary>
    /// Statistics specific to a transmitter.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Statistics specific to a transmitter.")]
    public class TxStatistics
    {
    }
}
