using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// The syslog server a unit sends its logs to.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "The syslog server the device sends its logs to.")]
    public class SyslogServerSettings : IDeepCloneable
    {
        /// <summary>
        /// Port used when none is given: the standard syslog port.
        /// </summary>
        public const int DefaultPort = 514;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyslogServerSettings"/> class, disabled, on
        /// the default port.
        /// </summary>
        public SyslogServerSettings()
        {
            Port = DefaultPort;
        }

        /// <summary>
        /// Indicates whether logs are sent to the server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsEnabled), Description = "Indicates whether logs are sent to the server.", IsRequired = true)]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Host name or IP address of the server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Address), Description = "Host name or IP address of the server.", IsRequired = false)]
        public string Address { get; set; }

        /// <summary>
        /// Port of the server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Port), Description = "Port of the server.", IsRequired = false)]
        public int Port { get; set; }

        /// <summary>
        /// Returns a new instance with the same values.
        /// </summary>
        /// <returns>A new SyslogServerSettings instance</returns>
        public virtual object DeepClone()
        {
            return DeepClone(new SyslogServerSettings());
        }

        /// <summary>
        /// Copies the values of this instance into the given one and returns it.
        /// </summary>
        /// <param name="obj">The target, a SyslogServerSettings; another object is returned unchanged.</param>
        /// <returns>The target.</returns>
        protected virtual object DeepClone(object obj)
        {
            if (obj is SyslogServerSettings target)
            {
                target.IsEnabled = IsEnabled;
                target.Address = Address;
                target.Port = Port;
            }
            return obj;
        }
    }

    /// <summary>
    /// How one process of a unit logs to the local log files of the unit.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "How a process of the device logs locally.")]
    public class LocalSyslogConfiguration
    {
        /// <summary>
        /// The process.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Process), Description = "The process.", IsRequired = true)]
        public DeviceProcess Process { get; set; }

        /// <summary>
        /// Least severe level written; less severe messages are dropped.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Severity), Description = "Least severe level written.", IsRequired = true)]
        public SyslogSeverity Severity { get; set; }
    }

    /// <summary>
    /// How one process of a unit logs to the syslog server (<see cref="SyslogServerSettings"/>).
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "How a process of the device logs to the syslog server.")]
    public class RemoteSyslogConfiguration
    {
        /// <summary>
        /// The process.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Process), Description = "The process.", IsRequired = true)]
        public DeviceProcess Process { get; set; }

        /// <summary>
        /// Indicates whether the process sends its messages to the server.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsEnabled), Description = "Indicates whether the process sends its messages to the server.", IsRequired = true)]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Least severe level sent; less severe messages are not sent.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Severity), Description = "Least severe level sent.", IsRequired = true)]
        public SyslogSeverity Severity { get; set; }
    }

    /// <summary>
    /// A process of a unit that logs. Explicit values keep transmitted numbers stable.
    /// </summary>
    public enum DeviceProcess
    {
        /// <summary>
        /// Zero, so default-initialized values read as Unknown.
        /// </summary>
        Unknown = 0,
        UnitControl = 1,
        VideoSyncEngine = 2,
        KVMdterminal = 3,
        Management = 4,
        Registry = 5,
    }

    /// <summary>
    /// Syslog severity levels (RFC 5424), from the most severe (0) to the least severe (7).
    /// </summary>
    public enum SyslogSeverity
    {
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Informational = 6,
        Debug = 7,
    }
}
