// Stands in for the real units: the in-memory state of one unit (identity, users, settings,
// information, connections, aggregations, EDIDs, secrets, syslog, time, log files...), which the
// web service reads and changes. Tests read it to check what a request did.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Extio3.Types;

namespace DeviceStandIn
{
    /// <summary>A user of a unit, with the password it logs in with.</summary>
    public sealed class StandInUser
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsDefaultAdmin { get; set; }
    }

    /// <summary>
    /// One stand-in unit and everything it keeps. Every change and every read made by the web
    /// service holds <see cref="Sync"/>; tests that look at the state while requests run should too.
    /// </summary>
    public sealed class StandInUnit
    {
        /// <summary>The user a new unit has, as the client's first-admin path logs in with it.</summary>
        public const string DefaultAdminUserName = "defaultAdmin";

        /// <summary>The default admin's password, as the client's first-admin path sends it.</summary>
        public const string DefaultAdminPassword = "DEFAULT_ADMIN_PASSWORD_PLACEHOLDER";

        /// <summary>The single account of a Maevex unit, and the password it comes with, as the client's MaevexController sends them.</summary>
        public const string MaevexUserName = "admin";
        public const string DefaultMaevexPassword = "DEFAULT_MAEVEX_PASSWORD_PLACEHOLDER";

        /// <summary>The public files' sub-folders: the log files and the log packages made of them.</summary>
        public const string LogFilesSubPath = "log_files";
        public const string LogPackagesSubPath = "log_packages";

        private static long nextMark = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;

        internal StandInUnit(StandInUnitSpec spec, int httpPort, string urn, StandInUnits owner)
        {
            Spec = spec;
            HttpPort = httpPort;
            Urn = urn;
            Owner = owner;

            Users.Add(new StandInUser { Name = DefaultAdminUserName, Password = DefaultAdminPassword, IsAdmin = true, IsDefaultAdmin = true });
            if (Kind == StandInUnitKind.MaevexEncoder || Kind == StandInUnitKind.MaevexDecoder)
            {
                Users.Add(new StandInUser { Name = MaevexUserName, Password = DefaultMaevexPassword, IsAdmin = true });
            }

            General = new GeneralInformation { BootMark = NewMark(), CommonInfoMark = NewMark(), InfoMark = NewMark(), CommonSettingsMark = NewMark(), SettingsMark = NewMark(), StatisticsMark = NewMark(), EdidSettingsMark = NewMark() };
            CommonInformation = new CommonInformation
            {
                DeviceType = IsReceiver ? DeviceType.Receiver : IsTransmitter ? DeviceType.Transmitter : DeviceType.Unknown,
                DetailedDeviceType = IsReceiver ? DetailedDeviceType.Receiver | DetailedDeviceType.Appliance | DetailedDeviceType.Quad
                    : IsTransmitter ? DetailedDeviceType.TransmitterKVM : DetailedDeviceType.Unknown,
                SerialNumber = spec.Uuid,
                FirmwareRevision = "3.2.0.0",
                PCBNumber = "STANDIN-" + spec.Kind,
                OperationalMode = OperationalMode.Receiver,
            };
            CommonSettings = new CommonSettings
            {
                FriendlyName = spec.FriendlyName,
                AllowedUnits = new HashSet<string>(),
                SyslogServerSettings = new SyslogServerSettings(),
            };
            if (IsReceiver || IsTransmitter)
            {
                var address = spec.Address.ToString();
                CommonInformation.EthernetInterfaces = new[]
                {
                    new EthernetInterfaceInformation { InterfaceID = "eth0", InUse = true, Ipv4Address = address, IpConfiguration = IpConfiguration.IPv4Only },
                    new EthernetInterfaceInformation { InterfaceID = "eth1", InUse = false, IpConfiguration = IpConfiguration.IPv4Only },
                };
                CommonSettings.EthernetInterface = new EthernetInterface("eth0") { IPv4Mode = IPv4Mode.Static, Ipv4Address = address, Ipv4NetMask = "255.0.0.0", Ipv4Gateway = "127.0.0.1", IpConfiguration = IpConfiguration.IPv4Only, MTU = 1500 };
                CommonSettings.FirstEthernetInterface = (EthernetInterface)CommonSettings.EthernetInterface.DeepClone();
                CommonSettings.SecondEthernetInterface = new EthernetInterface("eth1") { IPv4Mode = IPv4Mode.Dhcp, Ipv4Address = string.Empty, IpConfiguration = IpConfiguration.IPv4Only, MTU = 1500 };
                CommonSettings.TimeSettings = new TimeSettings { IsNTPEnabled = false, TimeZone = "UTC" };
                CommonSettings.EnableEapTls = false;
                CommonSettings.EapolVersion = EapolVersion.EAPOLv2;
                CommonSettings.EnableAuditLogs = false;
                CommonSettings.AuditLogMinLevel = SyslogSeverity.Informational;
            }
            if (IsReceiver)
            {
                RxInformation = new RxInformation { TransmittersDetected = new HashSet<string>(), TransmittersAuthorizedForLoggedInUser = new HashSet<string>(), AggregationsMark = NewMark() };
                RxInformation.USBDevices.Add(new USBDeviceInfo { GeneratedID = "usb-kbd-1", VendorId = 0x046D, ProductId = 0xC31C, Class = USBDeviceClass.USB_HID, VendorName = "StandIn", ProductName = "Keyboard" });
                RxInformation.USBDevices.Add(new USBDeviceInfo { GeneratedID = "usb-disk-1", VendorId = 0x0781, ProductId = 0x5567, Class = USBDeviceClass.MassStorage, VendorName = "StandIn", ProductName = "Drive" });
                CommonInformation.OutputsInformation = Enumerable.Range(0, 4).Select(i => new OutputInformation
                {
                    PortIndex = i,
                    AVSupport = AVCombination.AudioVideo,
                    IsConnected = true,
                    Video = new VideoOutputInformation { IsConnected = true, MonitorManufacturer = "STI", MonitorModel = "StandIn Monitor " + (i + 1), Edid = Enumerable.Range(0, EdidInformation.EdidBlockLength).Select(b => (byte)(b == 0 || b == 7 ? 0x00 : b < 7 ? 0xFF : i)).ToArray() },
                }).ToArray();
                RxSettings = new RxSettings
                {
                    AutoReconnect = true,
                    DefaultOSDLanguage = LocaleDetails.DefaultLocale,
                    DefaultOSDKeyboard = new KeyboardLayoutDetails { Code = "us", Name = "English (US)" },
                    IPV4AddressesToScan = new HashSet<string>(),
                    IPV6AddressesToScan = new HashSet<string>(),
                    FastSwitchUnits = new HashSet<string>(),
                    ConnectionSettingsByTransmitters = new Dictionary<string, ConnectionSettings>(),
                    HotKeys = new HotKeysSettings(),
                    Rs232 = new Rs232Settings { IsEnabled = false, BaudRate = 9600, DataBits = 8, Parity = RS232ParityCheck.None, StopBits = 1 },
                    PhysicalMonitorsLayout = new PhysicalMonitorsLayout(MonitorsLayout.Quad, new[] { RxDisplayOutputId.Top_Left, RxDisplayOutputId.Top_Right, RxDisplayOutputId.Bottom_Left, RxDisplayOutputId.Bottom_Right }),
                    HeadphoneAudioSource = AudioOutputSource.AVStream_SingleConnection,
                    PermitAllUsbHidDevices = true,
                    PermitAllUsbNonHidDevices = true,
                    LineoutAudioSource = AudioOutputSource.Disabled,
                };
                Languages.Add(LocaleDetails.DefaultLocale);
                Languages.Add(new LocaleDetails { Code = "fr-CA", Name = "Français (Canada)" });
                Languages.Add(new LocaleDetails { Code = "de-DE", Name = "Deutsch (Deutschland)" });
                Keyboards.Add(new KeyboardLayoutDetails { Code = "us", Name = "English (US)" });
                Keyboards.Add(new KeyboardLayoutDetails { Code = "ca-fr", Name = "French (Canada)" });
                Keyboards.Add(new KeyboardLayoutDetails { Code = "de", Name = "German" });
                Layouts.Add(DisplayOutputLayoutRegions.Default);
                Layouts.Add(new DisplayOutputLayoutRegions { Id = 1, Name = "Side by side" });
                Layouts.Add(new DisplayOutputLayoutRegions { Id = 2, Name = "Quad" });
            }
            if (IsTransmitter)
            {
                TxInformation = new TxInformation { ConnectedGuestReceiverUuids = new HashSet<string>(), ThumbnailRevisionByInput = new Dictionary<int, ulong> { { 0, 1UL } } };
                TxSettings = new TxSettings { ShowConnectedUser = true };
                CommonInformation.InputsInformation = new[] { new InputInformation { PortIndex = 0, AVSupport = AVCombination.AudioVideo, Video = new VideoInputInformation { IsVideoSignalPresent = true } } };
                FixedEdids[0] = new EdidSettings { IsFixed = false, Information = new EdidInformation { Edid = EdidInformation.EmptyEDID, Manufacturer = "STI", Model = "StandIn Monitor" } };
            }
            foreach (DeviceProcess process in Enum.GetValues(typeof(DeviceProcess)))
            {
                if (process == DeviceProcess.Unknown)
                {
                    continue;
                }
                LocalSyslog[process] = new LocalSyslogConfiguration { Process = process, Severity = SyslogSeverity.Informational };
                RemoteSyslog[process] = new RemoteSyslogConfiguration { Process = process, IsEnabled = false, Severity = SyslogSeverity.Warning };
            }

            FilesFolder = Path.Combine(Path.GetTempPath(), "DeviceStandIn", Uuid + "-" + Guid.NewGuid().ToString("N").Substring(0, 8), "files");
            WriteLogFiles();
        }

        /// <summary>Held by every request while it reads or changes the unit.</summary>
        public object Sync { get; } = new object();

        public StandInUnitSpec Spec { get; }
        public StandInUnitKind Kind => Spec.Kind;
        public string Uuid => Spec.Uuid;
        public IPAddress Address => Spec.Address;
        public int HttpPort { get; }

        /// <summary>The URN the unit answers SSDP searches as.</summary>
        public string Urn { get; }

        /// <summary>The unit's web service, e.g. "http://127.0.0.2:8080/".</summary>
        public Uri BaseUri => new Uri(string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/", Address, HttpPort));

        internal StandInUnits Owner { get; }

        public bool IsReceiver => Kind == StandInUnitKind.Receiver;
        public bool IsTransmitter => Kind == StandInUnitKind.Transmitter;
        public bool IsEncoder => Kind == StandInUnitKind.Sv2Encoder || Kind == StandInUnitKind.MaevexEncoder;
        public bool IsDecoder => Kind == StandInUnitKind.Sv2Decoder || Kind == StandInUnitKind.MaevexDecoder;

        public List<StandInUser> Users { get; } = new List<StandInUser>();

        public GeneralInformation General { get; }
        public CommonInformation CommonInformation { get; }
        public CommonSettings CommonSettings { get; set; }
        public RxInformation RxInformation { get; }
        public RxSettings RxSettings { get; set; }
        public TxInformation TxInformation { get; }
        public TxSettings TxSettings { get; set; }

        public List<AggregationConfigDetails> Aggregations { get; } = new List<AggregationConfigDetails>();
        public Dictionary<string, List<AggregationConfigDetails>> LocalAggregations { get; } = new Dictionary<string, List<AggregationConfigDetails>>(StringComparer.OrdinalIgnoreCase);
        public List<DisplayOutputLayoutRegions> Layouts { get; } = new List<DisplayOutputLayoutRegions>();
        public List<LocaleDetails> Languages { get; } = new List<LocaleDetails>();
        public List<KeyboardLayoutDetails> Keyboards { get; } = new List<KeyboardLayoutDetails>();
        public Dictionary<int, EdidSettings> FixedEdids { get; } = new Dictionary<int, EdidSettings>();
        public Dictionary<DeviceSecretType, string> DeviceSecrets { get; } = new Dictionary<DeviceSecretType, string>();
        public Dictionary<DeviceType, HashSet<string>> Siblings { get; } = new Dictionary<DeviceType, HashSet<string>>();
        public Dictionary<DeviceProcess, LocalSyslogConfiguration> LocalSyslog { get; } = new Dictionary<DeviceProcess, LocalSyslogConfiguration>();
        public Dictionary<DeviceProcess, RemoteSyslogConfiguration> RemoteSyslog { get; } = new Dictionary<DeviceProcess, RemoteSyslogConfiguration>();
        public LocalConsoleInputSourceId LocalConsoleInputSource { get; set; } = LocalConsoleInputSourceId.Input1;

        /// <summary>The unit's clock: the host's clock plus this offset (set by the time route).</summary>
        public TimeSpan ClockOffset { get; set; }
        public DateTime Now => DateTime.UtcNow + ClockOffset;

        public bool IsWanModeEnabled { get; set; }
        public string DebugControlString { get; set; }
        public string AutomaticLoginUserName { get; set; }
        public bool IsRemoteUserLoggedIn { get; set; }
        public int RebootCount { get; set; }

        /// <summary>The running or last bandwidth test: its role, partner and outcome.</summary>
        public bool IsBandwidthTestRunning { get; set; }
        public bool BandwidthTestIsServer { get; set; }
        public string BandwidthTestServerAddress { get; set; }
        public int BandwidthTestMaximum { get; set; }
        public DateTime BandwidthTestTimeStamp { get; set; }
        public int BandwidthTestPing { get; set; }
        public int BandwidthTestMeasured { get; set; }

        /// <summary>
        /// What settings-style requests without a handler of their own applied, by request path
        /// (lower case): a later GET of the same path reads it back.
        /// </summary>
        public Dictionary<string, object> StoredRequests { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The folder of the files served under /files/ (log files and log packages).</summary>
        public string FilesFolder { get; }
        public string LogFilesFolder => Path.Combine(FilesFolder, LogFilesSubPath);
        public string LogPackagesFolder => Path.Combine(FilesFolder, LogPackagesSubPath);

        /// <summary>The password each log package was made with, by file name.</summary>
        public Dictionary<string, string> PackagePasswords { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public StandInUser FindUser(string name) =>
            Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The user whose name and password these are, or null.</summary>
        public StandInUser Authenticate(string name, string password)
        {
            var user = FindUser(name);
            return user != null && string.Equals(user.Password, password, StringComparison.Ordinal) ? user : null;
        }

        /// <summary>The unit's context as it answers it: every part, with the current marks.</summary>
        public Context BuildContext()
        {
            return new Context
            {
                General = General,
                CommonInformation = CommonInformation,
                CommonSettings = CommonSettings,
                RxInformation = UnitService.Detected(this),
                RxSettings = RxSettings,
                TxInformation = TxInformation,
                TxSettings = TxSettings,
                Statistics = new[] { BuildStatistics() },
            };
        }

        public StatisticSample BuildStatistics()
        {
            // Process and CPU usage and the board temperature are the same in every sample here,
            // so only the statistics mark changes; a unit's statistics follow its actual load.
            return new StatisticSample
            {
                Mark = General.StatisticsMark = NewMark(),
                CommonStatistics = new CommonStatistics
                {
                    ProcessUsage = 3.5f,
                    CpuUsage = 12.5f,
                    Thermometers = new List<Thermometer> { new Thermometer { Name = "Board", Temperature = 41.5 } },
                },
                RxStatistics = IsReceiver ? new RxStatistics() : null,
                TxStatistics = IsTransmitter ? new TxStatistics() : null,
            };
        }

        public void CommonSettingsChanged() => General.CommonSettingsMark = NewMark();
        public void SettingsChanged() => General.SettingsMark = NewMark();
        public void CommonInfoChanged() => General.CommonInfoMark = NewMark();
        public void InfoChanged() => General.InfoMark = NewMark();
        public void EdidsChanged() => General.EdidSettingsMark = NewMark();

        public void AggregationsChanged()
        {
            if (RxInformation != null)
            {
                RxInformation.AggregationsMark = NewMark();
                InfoChanged();
            }
        }

        /// <summary>The files under the public sub-path, as (relative path, last write UTC, size).</summary>
        public List<Tuple<string, DateTime, long>> ListFiles(string subPath)
        {
            var folder = ResolvePublicPath(subPath);
            if (folder == null || !Directory.Exists(folder))
            {
                return null;
            }

            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new FileInfo(f))
                .Select(f => Tuple.Create(subPath.Trim('/') + "/" + f.Name, f.LastWriteTimeUtc, f.Length))
                .ToList();
        }

        /// <summary>The full path of a file under the public files folder, or null if it lies outside.</summary>
        public string ResolvePublicPath(string relativePath)
        {
            var root = Path.GetFullPath(FilesFolder);
            var full = Path.GetFullPath(Path.Combine(root, (relativePath ?? string.Empty).Replace('\\', '/').TrimStart('/')));
            return full == root || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
        }

        /// <summary>Writes the unit's log files: small real text files, one per kind of log.</summary>
        public void WriteLogFiles()
        {
            Directory.CreateDirectory(LogFilesFolder);
            Directory.CreateDirectory(LogPackagesFolder);
            foreach (var name in LogFileNames(LogFileType.Private | LogFileType.Public | LogFileType.Audit))
            {
                var path = Path.Combine(LogFilesFolder, name);
                var sb = new StringBuilder();
                for (int i = 0; i < 5; i++)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:o} {1} {2}: {3} entry {4}\n", Now.AddSeconds(i - 5), Uuid, Spec.FriendlyName, Path.GetFileNameWithoutExtension(name), i + 1);
                }
                File.AppendAllText(path, sb.ToString());
            }
        }

        /// <summary>Log file names of the kinds in <paramref name="type"/>.</summary>
        public static IEnumerable<string> LogFileNames(LogFileType type)
        {
            if ((type & LogFileType.Private) != 0) yield return "activity.log";
            if ((type & LogFileType.Public) != 0) yield return "session.log";
            if ((type & LogFileType.Audit) != 0) yield return "audit.log";
        }

        /// <summary>Removes the unit's files from disk.</summary>
        internal void DeleteFiles()
        {
            try
            {
                var unitFolder = Path.GetDirectoryName(FilesFolder);
                if (Directory.Exists(unitFolder))
                {
                    Directory.Delete(unitFolder, true);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        internal static long NewMark() => System.Threading.Interlocked.Increment(ref nextMark);

        public override string ToString() => Spec.ToString();
    }
}
