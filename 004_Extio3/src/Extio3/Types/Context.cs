using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Everything known about a unit, as returned by the RetrieveContext request. Parts that did
    /// not change since the marks sent in the request may be left null by the unit.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Context of a receiver or transmitter.")]
    public class Context
    {
        /// <summary>
        /// Marks of the parts of the context and other general state.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(General), Description = "Marks of the parts of the context and general state.", IsRequired = true)]
        public GeneralInformation General { get; set; }

        /// <summary>
        /// Information common to receivers and transmitters.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(CommonInformation), Description = "Information common to receivers and transmitters.", IsRequired = true)]
        public CommonInformation CommonInformation { get; set; }

        /// <summary>
        /// Settings common to receivers and transmitters.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(CommonSettings), Description = "Settings common to receivers and transmitters.", IsRequired = true)]
        public CommonSettings CommonSettings { get; set; }

        /// <summary>
        /// Information specific to the receiver. Null for a transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RxInformation), Description = "Information specific to the receiver. Null for a transmitter.", IsRequired = false)]
        public RxInformation RxInformation { get; set; }

        /// <summary>
        /// Settings specific to the receiver. Null for a transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RxSettings), Description = "Settings specific to the receiver. Null for a transmitter.", IsRequired = false)]
        public RxSettings RxSettings { get; set; }

        /// <summary>
        /// Information specific to the transmitter. Null for a receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TxInformation), Description = "Information specific to the transmitter. Null for a receiver.", IsRequired = false)]
        public TxInformation TxInformation { get; set; }

        /// <summary>
        /// Settings specific to the transmitter. Null for a receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TxSettings), Description = "Settings specific to the transmitter. Null for a receiver.", IsRequired = false)]
        public TxSettings TxSettings { get; set; }

        /// <summary>
        /// Latest statistics samples. The newest one has the highest mark.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Statistics), Description = "Latest statistics samples.", IsRequired = false, AllowMultiple = true)]
        public StatisticSample[] Statistics { get; set; }
    }

    /// <summary>
    /// General part of a <see cref="Context"/>. Each mark grows when the matching part of the
    /// context changes; the client sends the marks back in its next RetrieveContext request.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Marks of the parts of the context and general state.")]
    public class GeneralInformation
    {
        /// <summary>
        /// Mark of the device boot.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(BootMark), Description = "Mark of the device boot.", IsRequired = true)]
        public long BootMark { get; set; }

        /// <summary>
        /// Mark of the common information (Context.CommonInformation).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(CommonInfoMark), Description = "Mark of the common information.", IsRequired = true)]
        public long CommonInfoMark { get; set; }

        /// <summary>
        /// Mark of the information (Context.RxInformation or Context.TxInformation).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InfoMark), Description = "Mark of the receiver or transmitter information.", IsRequired = true)]
        public long InfoMark { get; set; }

        /// <summary>
        /// Mark of the common settings (Context.CommonSettings).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(CommonSettingsMark), Description = "Mark of the common settings.", IsRequired = true)]
        public long CommonSettingsMark { get; set; }

        /// <summary>
        /// Mark of the settings (Context.RxSettings or Context.TxSettings).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(SettingsMark), Description = "Mark of the receiver or transmitter settings.", IsRequired = true)]
        public long SettingsMark { get; set; }

        /// <summary>
        /// Mark of the statistics (Context.Statistics).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(StatisticsMark), Description = "Mark of the statistics.", IsRequired = true)]
        public long StatisticsMark { get; set; }

        /// <summary>
        /// Mark of the fixed EDID settings of a transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EdidSettingsMark), Description = "Mark of the fixed EDID settings.", IsRequired = true)]
        public long EdidSettingsMark { get; set; }

        /// <summary>
        /// Indicates whether applied settings wait for a reboot of the unit to take effect.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsRebootPending), Description = "Indicates whether settings wait for a reboot to take effect.", IsRequired = true)]
        public bool IsRebootPending { get; set; }
    }
}
