using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// Settings common to receivers and transmitters.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "Settings common to receivers and transmitters.")]
    public partial class CommonSettings : IDeepCloneable
    {
        /// <summary>
        /// Human-readable name of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FriendlyName), Description = "Human-readable name of the unit.", IsRequired = true)]
        public string FriendlyName { get; set; }

        /// <summary>
        /// Uuids of the units allowed to work with this one: the transmitters a receiver may
        /// connect to, or the receivers allowed to connect to a transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AllowedUnits), Description = "Uuids of the units allowed to work with this one.", IsRequired = true, AllowMultiple = true)]
        public HashSet<string> AllowedUnits { get; set; }

        /// <summary>
        /// Indicates whether the two network interfaces are bonded into one.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EnableNetworkBonding), Description = "Indicates whether the two network interfaces are bonded.", IsRequired = true)]
        public bool EnableNetworkBonding { get; set; }

        /// <summary>
        /// Indicates whether audio is disabled. Takes effect after a reboot.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DisableAudio), Description = "Indicates whether audio is disabled.", IsRequired = true)]
        public bool DisableAudio { get; set; }

        /// <summary>
        /// Indicates whether HDCP is enabled. Takes effect after a reboot.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EnableHdcp), Description = "Indicates whether HDCP is enabled.", IsRequired = true)]
        public bool EnableHdcp { get; set; }

        /// <summary>
        /// Indicates whether the unit wakes up on a Wake-on-LAN packet.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EnableWakeOnLan), Description = "Indicates whether Wake-on-LAN is enabled.", IsRequired = true)]
        public bool EnableWakeOnLan { get; set; }

        /// <summary>
        /// Indicates whether the power button of the unit is ignored.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(DisablePowerButton), Description = "Indicates whether the power button is ignored.", IsRequired = true)]
        public bool DisablePowerButton { get; set; }

        /// <summary>
        /// Indicates whether a long press of the power button forces a reboot.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AllowForceReboot), Description = "Indicates whether the unit can be forced to reboot.", IsRequired = true)]
        public bool AllowForceReboot { get; set; }

        /// <summary>
        /// Indicates whether the unit keeps audit logs; null when the unit does not report it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EnableAuditLogs), Description = "Indicates whether the unit keeps audit logs; null when the unit does not report it.", IsRequired = false)]
        public bool? EnableAuditLogs { get; set; }

        /// <summary>
        /// Minimum severity of the audit log entries kept; null when the unit does not report it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(AuditLogMinLevel), Description = "Minimum severity of the audit log entries kept; null when the unit does not report it.", IsRequired = false)]
        public SyslogSeverity? AuditLogMinLevel { get; set; }

        /// <summary>
        /// Settings of the syslog server the unit sends its logs to.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(SyslogServerSettings), Description = "Settings of the syslog server.", IsRequired = false)]
        public SyslogServerSettings SyslogServerSettings { get; set; }

        /// <summary>
        /// What the unit does when power comes back after a loss.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(PowerRecoveryPolicy), Description = "What the unit does when power comes back after a loss.", IsRequired = true)]
        public PowerRecoveryPolicy PowerRecoveryPolicy { get; set; }

        /// <summary>
        /// Settings of the Ethernet interface in use (or of the bond when the interfaces are bonded).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EthernetInterface), Description = "Settings of the Ethernet interface in use (or of the bond when the interfaces are bonded).", IsRequired = false)]
        public EthernetInterface EthernetInterface { get; set; }

        /// <summary>
        /// Settings of the first Ethernet interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FirstEthernetInterface), Description = "Settings of the first Ethernet interface.", IsRequired = false)]
        public EthernetInterface FirstEthernetInterface { get; set; }

        /// <summary>
        /// Settings of the second Ethernet interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(SecondEthernetInterface), Description = "Settings of the second Ethernet interface.", IsRequired = false)]
        public EthernetInterface SecondEthernetInterface { get; set; }

        /// <summary>
        /// Indicates whether 802.1X EAP-TLS authentication is enabled; null when the unit does not report it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EnableEapTls), Description = "Indicates whether 802.1X EAP-TLS authentication is enabled; null when the unit does not report it.", IsRequired = false)]
        public bool? EnableEapTls { get; set; }

        /// <summary>
        /// EAPOL version used by 802.1X authentication; null when the unit does not report it.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EapolVersion), Description = "EAPOL version used by 802.1X authentication; null when the unit does not report it.", IsRequired = false)]
        public EapolVersion? EapolVersion { get; set; }

        /// <summary>
        /// Time settings of the unit: NTP synchronization and time zone.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(TimeSettings), Description = "Time settings of the unit: NTP synchronization and time zone.", IsRequired = false)]
        public TimeSettings TimeSettings { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new CommonSettings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new CommonSettings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a CommonSettings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is CommonSettings target)
            {
                target.FriendlyName = FriendlyName;
                target.AllowedUnits = AllowedUnits != null ? new HashSet<string>(AllowedUnits) : null;
                target.EnableNetworkBonding = EnableNetworkBonding;
                target.EnableEapTls = EnableEapTls;
                target.EapolVersion = EapolVersion;
                target.DisableAudio = DisableAudio;
                target.EnableHdcp = EnableHdcp;
                target.EnableWakeOnLan = EnableWakeOnLan;
                target.DisablePowerButton = DisablePowerButton;
                target.AllowForceReboot = AllowForceReboot;
                target.SyslogServerSettings = SyslogServerSettings?.DeepClone() as SyslogServerSettings;
                target.EnableAuditLogs = EnableAuditLogs;
                target.AuditLogMinLevel = AuditLogMinLevel;
                target.PowerRecoveryPolicy = PowerRecoveryPolicy;
                target.EthernetInterface = EthernetInterface?.DeepClone() as EthernetInterface;
                target.FirstEthernetInterface = FirstEthernetInterface?.DeepClone() as EthernetInterface;
                target.SecondEthernetInterface = SecondEthernetInterface?.DeepClone() as EthernetInterface;
                target.TimeSettings = TimeSettings?.DeepClone() as TimeSettings;
            }
            return obj;
        }
    }
}
