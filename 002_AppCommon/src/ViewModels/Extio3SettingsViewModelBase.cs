using AppAndDevice;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// View model for Extio 3 general settings
	/// </summary>
	public abstract class Extio3SettingsViewModelBase : UnitSettingsViewModelBase
	{
		#region Static members

		private static readonly LoggerExt Log =
			new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
		/// <summary>
		/// Every PowerRecoveryPolicy except None, shared by all instances. None is only the reset
		/// value and is not offered to users.
		/// </summary>
		private static readonly List<PowerRecoveryPolicy> StaticPowerRecoveryPolicies =
			new List<PowerRecoveryPolicy>(EnumHelper.GetValuesExcept<PowerRecoveryPolicy>(PowerRecoveryPolicy.None));

		/// <summary>
		/// Every SyslogSeverity, offered as minimum audit log level.
		/// </summary>
		private static readonly List<SyslogSeverity> StaticAuditLogLevels =
			new List<SyslogSeverity>(EnumHelper.GetValuesExcept<SyslogSeverity>());

		#endregion

		#region CommonDeviceProperties ViewModel

		// Tracks shared device values
		[IgnoreDataMember]
		public CommonDeviceProperties CommonDeviceProperties { get; } = new CommonDeviceProperties();
		[IgnoreDataMember]
		public bool CanCancelApplyTokenSource { get; private set; } = true;

		#endregion

		#region NetworkViewModel ViewModels

		[IgnoreDataMember]
		public NetworkViewModel NetworkViewModel { get; } = new();

		#endregion

		#region SyslogServer ViewModel

		[IgnoreDataMember]
		public SyslogSettingsViewModel SyslogServerViewModel { get; } = new();

		#endregion

		#region File Download ViewModels

		[IgnoreDataMember]
		public FileDownloadViewModel PrivateLogsFileDownloadViewModel { get; } =
			new FileDownloadViewModel(LogFileType.Private);

		[IgnoreDataMember]
		public FileDownloadViewModel PublicLogsFileDownloadViewModel { get; } =
			new FileDownloadViewModel(LogFileType.Public);

		[IgnoreDataMember]
		public FileDownloadViewModel AuditsFileDownloadViewModel { get; } =
			new FileDownloadViewModel(LogFileType.Audit);

		#endregion

		#region DateTime & Time sync ViewModels

		[IgnoreDataMember]
		public DateTimeViewModel DateTimeViewModel { get; } = new();

		#endregion

		#region RS232 ViewModels
		[IgnoreDataMember]
		public Rs232ViewModel Rs232ViewModel { get; } = new();

		#endregion

		#region Streaming Settings ViewModels

		[IgnoreDataMember]
		public StreamingSettingsViewModel StreamingSettingsViewModel { get; } = new();

		#endregion

		#region Hotkeys Settings ViewModels

		[IgnoreDataMember]
		public HotKeysViewModel HotKeysViewModel { get; } = new();

		#endregion

		#region Usb Settings View Models

		[IgnoreDataMember]
		public UsbSettingsViewModel UsbSettingsViewModel { get; } = new();

		#endregion

		#region Fields
		private bool applyInProgress;

		private IMainWindowControl mainWindowControl;

		private string connectedDeviceUuid;
		private string connectedDeviceFriendlyName;
		private string connectionName;
		private bool   isConnectedToDevice;

		private bool disablePowerButton;
		private bool allowForceReboot;
		private bool disableAudio;
		private bool audioCurrentlyDisabledOnDevice;
		private bool disableAudioRebootNeeded;
		private UnitComponents unitComponents;
		private PowerRecoveryPolicy powerRecoveryPolicy;
		private bool enableWakeOnLan;
		private bool? enableAuditLogs;
		private SyslogSeverity? auditLogMinLevel;
		private bool isAppliance;

		private bool connectionChanging;

		private bool isDirty;
		private bool isNetworkDirty;
		private bool isRS232Dirty;
		private bool isDateTimeDirty;
		private bool isOtherSettingsDirty;
		private bool isStreamingSettingsDirty;
		private bool isConnectionDirty;
		private bool isAggregationsDirty;
		private bool isMonitorConnectionsDirty;
		private bool isOsdDirty;
		private bool isHotKeysDirty;
		private bool isUsbSettingsDirty;
		private bool isAudioDirty;
		private bool isManualTransmittersDiscoveryDirty;

		private bool                 hasInvalidSettings;
		private bool                 hasWarningProperties;
		private InvalidProperty      invalidProperties;
		private WarningProperty      warningProperties;
		private bool                 synchronizationDone;

		private bool modifyNetwork;
		private bool isMultiLanDirty;
		private bool modifyRS232;
		private bool isMultiRS232Dirty;
		private bool modifyDateTime;
		private bool isMultiDateTimeDirty;
		private bool modifyOtherSettings;
		private bool modifyUSBSettings;
		private bool modifyHotKeys;
		private bool modifyAudioSettings;
		private bool modifyMonitorSettings;
		private bool modifyOsdSettings;
		private bool isMultiOtherSettingsDirty;
		private bool isMultiStreamingSettingsDirty;
		private bool isMultiHotKeysDirty;
		private bool modifyRXConnectionSettings;
		private bool modifyRXAggregationsSettings;
		private bool modifyTXConnectionSettings;
		private bool modifyTXStreamingSettings;
		private bool modifyTXEdidSettings;
		private bool isMultiRXConnectionDirty;
		private bool isMultiRXAggregationsDirty;
		private bool isMultiTXConnectionDirty;
		private bool isMultiTXEdidSettingsDirty;
		private bool isMultiMonitorDirty;
		private bool isMultiOsdDirty;
		private bool isMultiUsbDirty;
		private bool isMultiAudioDirty;
		private bool isMultiDirty;
		private bool isMultiMixOfDualsAndQuads;
		private bool isMultiMixofSyslogCerts;
		private bool hasMultiInvalidSettings;
		private bool isMultiManualTransmittersDiscoveryDirty;
		private bool modifyManualTransmittersDiscoverySettings;
		private bool enableHdcp;
		private bool hdcpCurrentlyEnabledOnDevice;
		private bool enableHdcpRebootNeeded;
		#endregion

		#region Abstract members

		public abstract ExportedConfiguration CreateConfigurationToExport(bool defaultConfiguration = false);

		public abstract Task<Result> ApplyAsync();

		public abstract Task<Result> ChangeOperationalModeAsync();

		public abstract void UpdateIsDirty();

		public abstract Task ResetBaselineAsync();

		#endregion

		#region Constructor

		/// <summary>
		/// All sections start as modifiable and no group section is dirty. ResetMultiFlags clears
		/// the modify flags for group selection.
		/// </summary>
		protected Extio3SettingsViewModelBase()
		{
			ModifyDateTime = true;
			ModifyNetwork = true;
			ModifyOtherSettings = true;
			ModifyRS232 = true;
			ModifyUSBSettings = true;
			ModifyMonitorSettings = true;
			ModifyOsdSettings = true;
			ModifyAudioSettings = true;
			ModifyRXConnectionSettings = true;
			ModifyRXAggregationsSettings = true;
			ModifyTXConnectionSettings = true;
			ModifyTXStreamingSettings = true;
			ModifyTXEdidSettings = true;
			ModifyHotKeysSettings = true;
			ModifyManualTransmittersDiscoverySettings = true;

			IsMultiLanDirty = false;
			IsMultiRS232Dirty = false;
			IsMultiDateTimeDirty = false;
			IsMultiOtherSettingsDirty = false;
			IsMultiStreamingSettingsDirty = false;
			IsMultiRXConnectionDirty = false;
			IsMultiTXConnectionDirty = false;
			IsMultiTXEdidSettingsDirty = false;
			IsMultiHotKeysDirty = false;
			IsMultiMonitorDirty = false;
			IsMultiOsdDirty = false;
			IsMultiUsbDirty = false;
			IsMultiAudioDirty = false;
			IsMultiManualTransmittersDiscoveryDirty = false;
			IsMultiRXAggregationsDirty = false;
			IsMultiDirty = false;
		}

		#endregion

		#region DialogInterfaces
		/// <summary>
		/// Hosted main window control
		/// </summary>
		[IgnoreDataMember]
		public IMainWindowControl MainWindowControl
		{
			get => mainWindowControl;
			set
			{
				if (value != mainWindowControl)
				{
					mainWindowControl = value;
					SignalPropertyChanged(nameof(MainWindowControl));
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Indicate whether a change is currently being applied to the device.
		/// </summary>
		[IgnoreDataMember]
		public bool ChangeInProgress
		{
			get => applyInProgress;
			set
			{
				if (value != applyInProgress)
				{
					applyInProgress = value;
					SignalPropertyChanged(nameof(ChangeInProgress));
				}
			}
		}

		#region Connection properties

		/// <summary>
		/// Uuid of currently connected Extio3 Unit
		/// </summary>
		[IgnoreDataMember]
		public string ConnectedDeviceUuid
		{
			get => connectedDeviceUuid;
			set
			{
				if (value != connectedDeviceUuid)
				{
					connectedDeviceUuid = value;
					SignalPropertyChanged(nameof(ConnectedDeviceUuid));

					// Also update is Connected
					IsConnectedToDevice = !string.IsNullOrEmpty(connectedDeviceUuid);
				}
			}
		}

		/// <summary>
		/// Full Name/Address to use to connect to <see cref="ConnectedDeviceUuid"/>
		/// </summary>
		[IgnoreDataMember]
		public string ConnectedDeviceFriendlyName
		{
			get => connectedDeviceFriendlyName;
			set
			{
				if (value != connectedDeviceFriendlyName)
				{
					// Null is stored as empty, so consumers never see null after a set. The
					// initial field value, however, is still null.
					connectedDeviceFriendlyName = value ?? string.Empty;
					SignalPropertyChanged(nameof(ConnectedDeviceFriendlyName));
				}
			}
		}

		/// <summary>
		/// Friendly name to the connection where <see cref="ConnectedDeviceUuid"/> is attached.
		/// </summary>
		[IgnoreDataMember]
		public string ConnectionName
		{
			get => connectionName;
			set
			{
				if (value != connectionName)
				{
					connectionName = value ?? string.Empty;
					SignalPropertyChanged(nameof(ConnectionName));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsConnectedToDevice
		{
			get => isConnectedToDevice;
			set
			{
				if (value != isConnectedToDevice)
				{
					isConnectedToDevice = value;
					SignalPropertyChanged(nameof(IsConnectedToDevice));
					SignalPropertyChanged(nameof(EnableDisconnectionButton));
				}
			}
		}
		[IgnoreDataMember]
		public bool ConnectionChanging
		{
			get => connectionChanging;
			set
			{
				if (value != connectionChanging)
				{
					connectionChanging = value;
					SignalPropertyChanged(nameof(ConnectionChanging));
					SignalPropertyChanged(nameof(EnableDisconnectionButton));
				}
			}
		}

		/// <summary>
		/// Indicate that the disconnection button should be enabled.
		/// </summary>
		[IgnoreDataMember]
		public bool EnableDisconnectionButton
		{
			get { return IsConnectedToDevice && !ConnectionChanging; }
		}
		#endregion
		#region Common properties

		[IgnoreDataMember]
		public bool SkipSynchronizationFromExternalUpdate { get; private set; }

		[IgnoreDataMember]
		public bool AllowForceReboot
		{
			get => allowForceReboot;
			set
			{
				if (value != allowForceReboot)
				{
					allowForceReboot = value;
					SignalPropertyChanged(nameof(AllowForceReboot));

					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}

		[IgnoreDataMember]
		public bool DisablePowerButton
		{
			get => disablePowerButton;
			set
			{
				if (value != disablePowerButton)
				{
					disablePowerButton = value;
					SignalPropertyChanged(nameof(DisablePowerButton));

					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}

		[IgnoreDataMember]
		public bool DisableAudio
		{
			get => disableAudio;
			set
			{
				if (value != disableAudio)
				{
					// Reboot-needed is computed against the last snapshot. Without a snapshot, the
					// device is assumed to have audio enabled.
					disableAudio = value;

					//update DisableAudioRebootNeeded
					DisableAudioRebootNeeded = !((LatestSnapshot?.Context?.CommonSettings?.DisableAudio ?? false) == value);

					SignalPropertyChanged(nameof(DisableAudio));

					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}

		[IgnoreDataMember]
		public bool AudioCurrentlyDisabledOnDevice
		{
			get => audioCurrentlyDisabledOnDevice;
			set
			{
				if (value != audioCurrentlyDisabledOnDevice)
				{
					audioCurrentlyDisabledOnDevice = value;
					SignalPropertyChanged(nameof(AudioCurrentlyDisabledOnDevice));

				}
			}
		}

		[IgnoreDataMember]
		public bool DisableAudioRebootNeeded
		{
			get => disableAudioRebootNeeded;
			set
			{
				if (value != disableAudioRebootNeeded)
				{
					disableAudioRebootNeeded = value;
					SignalPropertyChanged(nameof(DisableAudioRebootNeeded));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsAppliance
		{
			get => isAppliance;
			set
			{
				if (value != isAppliance)
				{
					isAppliance = value;
					SignalPropertyChanged(nameof(IsAppliance));
				}
			}
		}

		#endregion

		#region IsDirty flags

		[IgnoreDataMember]
		public bool IsDirty
		{
			get => isDirty;
			set
			{
				if (value != isDirty)
				{
					isDirty = value;
					SignalPropertyChanged(nameof(IsDirty));

					// Changing the dirty state updates Apply and Undo directly.
					UpdateMainWindowActionStates();
				}
			}
		}

		[IgnoreDataMember]
		public bool IsNetworkSettingsDirty
		{
			get => isNetworkDirty;
			set
			{
				if (value != isNetworkDirty)
				{
					isNetworkDirty = value;
					SignalPropertyChanged(nameof(IsNetworkSettingsDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsOtherSettingsDirty
		{
			get => isOtherSettingsDirty;
			set
			{
				if (value != isOtherSettingsDirty)
				{
					isOtherSettingsDirty = value;
					SignalPropertyChanged(nameof(IsOtherSettingsDirty));
				}
			}
		}


		[IgnoreDataMember]
		public bool IsRS232SettingsDirty
		{
			get => isRS232Dirty;
			set
			{
				if (value != isRS232Dirty)
				{
					isRS232Dirty = value;
					SignalPropertyChanged(nameof(IsRS232SettingsDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsDateTimeSettingsDirty
		{
			get => isDateTimeDirty;
			set
			{
				if (value != isDateTimeDirty)
				{
					isDateTimeDirty = value;
					SignalPropertyChanged(nameof(IsDateTimeSettingsDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsStreamingSettingsDirty
		{
			get => isStreamingSettingsDirty;
			set
			{
				if (value != isStreamingSettingsDirty)
				{
					isStreamingSettingsDirty = value;
					SignalPropertyChanged(nameof(IsStreamingSettingsDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsHotKeysDirty
		{
			get => isHotKeysDirty;
			set
			{
				if (value != isHotKeysDirty)
				{
					isHotKeysDirty = value;
					SignalPropertyChanged(nameof(IsHotKeysDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsUsbSettingsDirty
		{
			get => isUsbSettingsDirty;
			set
			{
				if (value != isUsbSettingsDirty)
				{
					isUsbSettingsDirty = value;
					SignalPropertyChanged(nameof(IsUsbSettingsDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsManualTransmittersDiscoveryDirty
		{
			get => isManualTransmittersDiscoveryDirty;
			set
			{
				if (value != isManualTransmittersDiscoveryDirty)
				{
					isManualTransmittersDiscoveryDirty = value;
					SignalPropertyChanged(nameof(IsManualTransmittersDiscoveryDirty));
					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}

		[IgnoreDataMember]
		public bool IsConnectionDirty
		{
			get => isConnectionDirty;
			set
			{
				if (value != isConnectionDirty)
				{
					isConnectionDirty = value;
					SignalPropertyChanged(nameof(IsConnectionDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsAggregationsDirty
		{
			get => isAggregationsDirty;
			set
			{
				if (value != isAggregationsDirty)
				{
					isAggregationsDirty = value;
					SignalPropertyChanged(nameof(IsAggregationsDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsMonitorConnectionsDirty
		{
			get => isMonitorConnectionsDirty;
			set
			{
				if (value != isMonitorConnectionsDirty)
				{
					isMonitorConnectionsDirty = value;
					SignalPropertyChanged(nameof(IsMonitorConnectionsDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsOsdDirty
		{
			get => isOsdDirty;
			set
			{
				if (value != isOsdDirty)
				{
					isOsdDirty = value;
					SignalPropertyChanged(nameof(IsOsdDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsAudioDirty
		{
			get => isAudioDirty;
			set
			{
				if (value != isAudioDirty)
				{
					isAudioDirty = value;
					SignalPropertyChanged(nameof(IsAudioDirty));
				}
			}
		}

		#endregion

		#region Validation

		/// <summary>
		/// Indicate whether this view model contains invalid setting
		/// </summary>
		[IgnoreDataMember]
		public bool HasInvalidSettings
		{
			get => hasInvalidSettings;
			set
			{
				if (hasInvalidSettings != value)
				{
					hasInvalidSettings = value;
					SignalPropertyChanged(nameof(HasInvalidSettings));
					UpdateMainWindowActionStates();
				}
			}
		}

		[IgnoreDataMember]
		public bool IsMultiLanDirty
		{
			get => isMultiLanDirty;
			set
			{
				if (value != isMultiLanDirty)
				{
					isMultiLanDirty = value;
					SignalPropertyChanged(nameof(IsMultiLanDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiRS232Dirty
		{
			get => isMultiRS232Dirty;
			set
			{
				if (value != isMultiRS232Dirty)
				{
					isMultiRS232Dirty = value;
					SignalPropertyChanged(nameof(IsMultiRS232Dirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiDateTimeDirty
		{
			get => isMultiDateTimeDirty;
			set
			{
				if (value != isMultiDateTimeDirty)
				{
					isMultiDateTimeDirty = value;
					SignalPropertyChanged(nameof(IsMultiDateTimeDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsMultiOtherSettingsDirty
		{
			get => isMultiOtherSettingsDirty;
			set
			{
				if (value != isMultiOtherSettingsDirty)
				{
					isMultiOtherSettingsDirty = value;
					SignalPropertyChanged(nameof(IsMultiOtherSettingsDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiStreamingSettingsDirty
		{
			get => isMultiStreamingSettingsDirty;
			set
			{
				if (value != isMultiStreamingSettingsDirty)
				{
					isMultiStreamingSettingsDirty = value;
					SignalPropertyChanged(nameof(IsMultiStreamingSettingsDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiHotKeysDirty
		{
			get => isMultiHotKeysDirty;
			set
			{
				if (value != isMultiHotKeysDirty)
				{
					isMultiHotKeysDirty = value;
					SignalPropertyChanged(nameof(IsMultiHotKeysDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsMultiRXConnectionDirty
		{
			get => isMultiRXConnectionDirty;
			set
			{
				if (value != isMultiRXConnectionDirty)
				{
					isMultiRXConnectionDirty = value;
					SignalPropertyChanged(nameof(IsMultiRXConnectionDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiRXAggregationsDirty
		{
			get => isMultiRXAggregationsDirty;
			set
			{
				if (value != isMultiRXAggregationsDirty) 
				{ 
					isMultiRXAggregationsDirty = value;
					SignalPropertyChanged( nameof(IsMultiRXAggregationsDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiTXConnectionDirty
		{
			get => isMultiTXConnectionDirty;
			set
			{
				if (value != isMultiTXConnectionDirty)
				{
					isMultiTXConnectionDirty = value;
					SignalPropertyChanged(nameof(IsMultiTXConnectionDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiTXEdidSettingsDirty
		{
			get => isMultiTXEdidSettingsDirty;
			set
			{
				if (value != isMultiTXEdidSettingsDirty)
				{
					isMultiTXEdidSettingsDirty = value;
					SignalPropertyChanged(nameof(IsMultiTXEdidSettingsDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiMonitorDirty
		{
			get => isMultiMonitorDirty;
			set
			{
				if (value != isMultiMonitorDirty)
				{
					isMultiMonitorDirty = value;
					SignalPropertyChanged(nameof(IsMultiMonitorDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiOsdDirty
		{
			get => isMultiOsdDirty;
			set
			{
				if (value != isMultiOsdDirty)
				{
					isMultiOsdDirty = value;
					SignalPropertyChanged(nameof(IsMultiOsdDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiUsbDirty
		{
			get => isMultiUsbDirty;
			set
			{
				if (value != isMultiUsbDirty)
				{
					isMultiUsbDirty = value;
					SignalPropertyChanged(nameof(IsMultiUsbDirty));
				}
			}
		}
		[IgnoreDataMember]
		public bool IsMultiAudioDirty
		{
			get => isMultiAudioDirty;
			set
			{
				if (value != isMultiAudioDirty)
				{
					isMultiAudioDirty = value;
					SignalPropertyChanged(nameof(IsMultiAudioDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsMultiManualTransmittersDiscoveryDirty
		{
			get => isMultiManualTransmittersDiscoveryDirty;
			set
			{
				if (value != isMultiManualTransmittersDiscoveryDirty)
				{
					isMultiManualTransmittersDiscoveryDirty = value;
					SignalPropertyChanged(nameof(IsMultiManualTransmittersDiscoveryDirty));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsMultiDirty
		{
			get => isMultiDirty;
			set
			{
				if (value != isMultiDirty)
				{
					isMultiDirty = value;
					SignalPropertyChanged(nameof(IsMultiDirty));
					UpdateMainWindowActionStates();
				}
			}
		}

		[IgnoreDataMember]
		public bool HasMultiInvalidSettings
		{
			get => hasMultiInvalidSettings;
			set
			{
				if (value != hasMultiInvalidSettings) 
				{ 
					hasMultiInvalidSettings = value;
					SignalPropertyChanged(nameof(HasMultiInvalidSettings));
					UpdateMainWindowActionStates();
				}
			}
		}

		[IgnoreDataMember]
		public bool IsMultiMixOfDualsAndQuads
		{
			get => isMultiMixOfDualsAndQuads;
			set
			{
				if (value != isMultiMixOfDualsAndQuads)
				{
					isMultiMixOfDualsAndQuads = value;
					SignalPropertyChanged(nameof(IsMultiMixOfDualsAndQuads));
				}
			}
		}

		[IgnoreDataMember]
		public bool IsMultiMixofSyslogCerts 
		{
			get => isMultiMixofSyslogCerts;
			set
			{
				if (value != isMultiMixofSyslogCerts)
				{
					isMultiMixofSyslogCerts = value;
					SignalPropertyChanged(nameof(IsMultiMixofSyslogCerts));
				}
			}
		}
		/// <summary>
		/// Indicate whether this view model contains any setting that requires a non-blocking notification
		/// </summary>
		[IgnoreDataMember]
		public bool HasWarningSettings
		{
			get => hasWarningProperties;
			set
			{
				if (hasWarningProperties != value)
				{
					hasWarningProperties = value;
					SignalPropertyChanged(nameof(HasWarningSettings));
				}
			}
		}

		#endregion

		#region Video Processor settings

		[IgnoreDataMember]
		public bool EnableHdcp
		{
			get => enableHdcp;
			set
			{
				if (value != enableHdcp)
				{
					enableHdcp = value;

					//update EnableHdcpRebootNeeded
					EnableHdcpRebootNeeded = !((LatestSnapshot?.Context?.CommonSettings?.EnableHdcp ?? false) == value);

					SignalPropertyChanged(nameof(EnableHdcp));

					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}

		[IgnoreDataMember]
		public bool HdcpCurrentlyEnabledOnDevice
		{
			get => hdcpCurrentlyEnabledOnDevice;
			set
			{
				if (value != hdcpCurrentlyEnabledOnDevice)
				{
					hdcpCurrentlyEnabledOnDevice = value;
					SignalPropertyChanged(nameof(HdcpCurrentlyEnabledOnDevice));
				}
			}
		}

		[IgnoreDataMember]
		public bool EnableHdcpRebootNeeded
		{
			get => enableHdcpRebootNeeded;
			set
			{
				if (value != enableHdcpRebootNeeded)
				{
					enableHdcpRebootNeeded = value;
					SignalPropertyChanged(nameof(EnableHdcpRebootNeeded));
				}
			}
		}
		#endregion
		[IgnoreDataMember]
		public bool NetworkBandwidthTestInProgress
		{
			get => networkBandwidthTestInProgress;
			set
			{
				if (value != networkBandwidthTestInProgress)
				{
					networkBandwidthTestInProgress = value;
					SignalPropertyChanged(nameof(NetworkBandwidthTestInProgress));
				}
			}
		}
		/// <summary>
		/// Starts true until Reset clears it.
		/// </summary>
		private bool networkBandwidthTestInProgress = true;
		[IgnoreDataMember]
		public bool IsApplyInProgress
		{
			get => isApplyInProgress;
			set { 
				if (value != isApplyInProgress)
				{
					isApplyInProgress = value;
					SignalPropertyChanged(nameof(IsApplyInProgress));
				}
			}
		}
		/// <summary>
		/// Last snapshot
		/// </summary>
		[IgnoreDataMember]
		public UnitSnapshot LatestSnapshot { get; protected set; }

		[IgnoreDataMember]
		public string TransmitterName
		{
			get => StringProvider.TransmitterName;
		}

		[IgnoreDataMember]
		public string ReceiverName
		{
			get => StringProvider.ReceiverName;
		}

		[IgnoreDataMember]
		public bool IsMultiUnitMaster
		{
			get => isMultiUnitMaster;
			set
			{
				if (value != isMultiUnitMaster)
				{
					isMultiUnitMaster = value;
					SignalPropertyChanged(nameof(IsMultiUnitMaster));
				}
			}
		}

		/// <summary>
		/// List of yet-to-commit invalid properties
		/// </summary>
		[IgnoreDataMember]
		public InvalidProperty InvalidProperties
		{
			get => invalidProperties;
			protected set
			{
				if (invalidProperties != value)
				{
					invalidProperties = value;
					SignalPropertyChanged(nameof(InvalidProperties));
				}
			}
		}

		[IgnoreDataMember]
		public WarningProperty WarningProperties
		{
			get => warningProperties;
			private set
			{
				if (warningProperties != value)
				{
					warningProperties = value;
					SignalPropertyChanged(nameof(WarningProperties));
				}
			}
		}

		/// <summary>
		/// Get the common name of the connected Extio 3 Unit. This is
		/// set from the Activate method.
		/// </summary>
		[IgnoreDataMember]
		public string MasterFriendlyName
		{
			get => masterFriendlyName;
			set
			{
				if (value != masterFriendlyName)
				{
					masterFriendlyName = value;
					SignalPropertyChanged(nameof(MasterFriendlyName));
				}
			}
		}
		private string masterFriendlyName;

		[IgnoreDataMember]
		public bool ModifyNetwork
		{
			get => modifyNetwork;
			set
			{
				if (value != modifyNetwork)
				{
					modifyNetwork = value;
					SignalPropertyChanged(nameof(ModifyNetwork));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyRS232
		{
			get => modifyRS232;
			set
			{
				if (value != modifyRS232)
				{
					modifyRS232 = value;
					SignalPropertyChanged(nameof(ModifyRS232));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyDateTime
		{
			get => modifyDateTime;
			set
			{
				if (value != modifyDateTime)
				{
					modifyDateTime = value;
					SignalPropertyChanged(nameof(ModifyDateTime));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyOtherSettings
		{
			get => modifyOtherSettings;
			set
			{
				if (value != modifyOtherSettings)
				{
					modifyOtherSettings = value;
					SignalPropertyChanged(nameof(ModifyOtherSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyUSBSettings
		{
			get => modifyUSBSettings;
			set
			{
				if (value != modifyUSBSettings)
				{
					modifyUSBSettings = value;
					SignalPropertyChanged(nameof(ModifyUSBSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}
		[IgnoreDataMember]
		public bool ModifyAudioSettings
		{
			get => modifyAudioSettings;
			set
			{
				if (value != modifyAudioSettings)
				{
					modifyAudioSettings = value;
					SignalPropertyChanged(nameof(ModifyAudioSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyMonitorSettings
		{
			get => modifyMonitorSettings;
			set
			{
				if (value != modifyMonitorSettings)
				{
					modifyMonitorSettings = value;
					SignalPropertyChanged(nameof(ModifyMonitorSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyOsdSettings
		{
			get => modifyOsdSettings;
			set
			{
				if (value != modifyOsdSettings)
				{
					modifyOsdSettings = value;
					SignalPropertyChanged(nameof(ModifyOsdSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}


		[IgnoreDataMember]
		public bool ModifyRXConnectionSettings
		{
			get => modifyRXConnectionSettings;
			set
			{
				if (value != modifyRXConnectionSettings)
				{
					modifyRXConnectionSettings = value;
					SignalPropertyChanged(nameof(ModifyRXConnectionSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}
		[IgnoreDataMember]
		public bool ModifyRXAggregationsSettings
		{
			get => modifyRXAggregationsSettings;
			set
			{
				if (value != modifyRXAggregationsSettings)
				{
					modifyRXAggregationsSettings = value;
					SignalPropertyChanged(nameof(ModifyRXAggregationsSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyTXConnectionSettings
		{
			get => modifyTXConnectionSettings;
			set
			{
				if (value != modifyTXConnectionSettings)
				{
					modifyTXConnectionSettings = value;
					SignalPropertyChanged(nameof(ModifyTXConnectionSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyTXStreamingSettings
		{
			get => modifyTXStreamingSettings;
			set
			{
				if (value != modifyTXStreamingSettings)
				{
					modifyTXStreamingSettings = value;
					SignalPropertyChanged(nameof(ModifyTXStreamingSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyTXEdidSettings
		{
			get => modifyTXEdidSettings;
			set
			{
				if (value != modifyTXEdidSettings)
				{
					modifyTXEdidSettings = value;
					SignalPropertyChanged(nameof(ModifyTXEdidSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		[IgnoreDataMember]
		public bool ModifyHotKeysSettings
		{
			get => modifyHotKeys;
			set
			{
				if (value != modifyHotKeys)
				{
					modifyHotKeys = value;
					SignalPropertyChanged(nameof(ModifyHotKeysSettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}


		[IgnoreDataMember]
		public bool ModifyManualTransmittersDiscoverySettings
		{
			get => modifyManualTransmittersDiscoverySettings;
			set
			{
				if (value != modifyManualTransmittersDiscoverySettings)
				{
					modifyManualTransmittersDiscoverySettings = value;
					SignalPropertyChanged(nameof(ModifyManualTransmittersDiscoverySettings));

					// Since a multi-selection has access to setting-specific
					// flags, this affects only the appropriate flag.
					UpdateIsDirty();
					UpdateHasMultiInvalidSettings();
				}
			}
		}

		/// <summary>
		/// Indicates common device components.  This is set from the Activate method.
		/// </summary>
		[IgnoreDataMember]
		public UnitComponents UnitComponents
		{
			get => unitComponents;
			set
			{
				if (value != unitComponents)
				{
					unitComponents = value;
					SignalPropertyChanged(nameof(UnitComponents));
				}
			}
		}

		/// <summary>
		/// Specifies how the KVM Switch reacts after power outage.
		/// </summary>
		[IgnoreDataMember]
		public PowerRecoveryPolicy PowerRecoveryPolicy
		{
			get => powerRecoveryPolicy;
			set
			{
				if (value != powerRecoveryPolicy)
				{
					powerRecoveryPolicy = value;
					SignalPropertyChanged(nameof(PowerRecoveryPolicy));

					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}

		/// <summary>
		/// Indicate whether the device accepts WOL packet to wake up.
		/// </summary>
		[IgnoreDataMember]
		public bool EnableWakeOnLan
		{
			get => enableWakeOnLan;
			set
			{
				if (value != enableWakeOnLan)
				{
					enableWakeOnLan = value;
					SignalPropertyChanged(nameof(EnableWakeOnLan));

					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}


		/// <summary>
		/// Indicates whether the unit keeps audit logs; null when the unit does not report it.
		/// </summary>
		[IgnoreDataMember]
		public bool? EnableAuditLogs
		{
			get => enableAuditLogs;
			set
			{
				if (value != enableAuditLogs)
				{
					enableAuditLogs = value;
					SignalPropertyChanged(nameof(EnableAuditLogs));

					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}

		/// <summary>
		/// Minimum severity of the audit log entries the unit keeps; null when the unit does not report it.
		/// </summary>
		[IgnoreDataMember]
		public SyslogSeverity? AuditLogMinLevel
		{
			get => auditLogMinLevel;
			set
			{
				if (value != auditLogMinLevel)
				{
					auditLogMinLevel = value;
					SignalPropertyChanged(nameof(AuditLogMinLevel));

					// Update IsDirty for all settings
					UpdateIsDirty();
				}
			}
		}

		/// <summary>
		/// Provide the list of values, for <see cref="AuditLogMinLevel"/>.
		/// </summary>
		[IgnoreDataMember]
		public List<SyslogSeverity> AuditLogLevels
		{
			get => StaticAuditLogLevels;
		}

		/// <summary>
		/// Provide the list of values, for <see cref="PowerRecoveryPolicy"/>.
		/// </summary>
		[IgnoreDataMember]
		public List<PowerRecoveryPolicy> PowerRecoveryPolicies
		{
			get => StaticPowerRecoveryPolicies;
		}
		#endregion
		#region Monitoring

		/// <summary>
		/// Indicates the monitoring is active
		/// </summary>
		[IgnoreDataMember]
		public bool MonitoringStarted { get; protected set; }

		#endregion
		#region Multi selection context

		/// <summary>
		/// Determines whether this view model represents a group configuration.
		/// </summary>
		[IgnoreDataMember]
		public bool IsMultiUnit { get; protected set; }

		protected ApplyTracking ApplyNetTrackingData { get; set; }

		protected ApplyTracking ApplyNetTrackingData1 { get; set; }

		protected ApplyTracking ApplyNetTrackingData2 { get; set; }

		protected CancellationTokenSource ApplyCancelSource { get; set; }
		/// <summary>
		/// Updated snapshot from a change to the configuration of a progressing ChangesToApply.
		/// </summary>
		protected UnitSnapshot PendingNewSnapshot { get; set; }

		private bool isMultiUnitMaster;
		private bool isApplyInProgress;

		/// <summary>
		/// Values expected in the first snapshot after apply. A NewMTU of 0 and an empty NewAddress
		/// both mean the value is not tracked.
		/// </summary>
		protected class ApplyTracking
		{
			public int    NewMTU { get; set; }
			public string NewAddress { get; set; }
			public string OldAddress { get; set; }
			public IPv4Mode NewIPv4Mode { get; set; }
			public IPv6Mode NewIPv6Mode { get; set; }
			public IpConfiguration NewIpConfiguration { get; set; }

		}
		#endregion

		/// <summary>
		/// Bit flags: combine values with |.
		/// </summary>
		[Flags]
		public enum WarningProperty
		{
			/// <summary>
			/// None must stay 0, so that comparing against None detects that no warning is set.
			/// </summary>
			None = 0,

			/// <summary>
			/// A settings passed to Apply requires the device to reboot for full effect.
			/// </summary>
			DisableWatchdog_NeedReboot = 1 << 0,
		}

		/// <summary>
		/// Configure debug options on the device.
		/// </summary>
		/// <param name="options">JSON string of settings</param>
		public async Task ConfigureDebugOptions(string options)
		{
			SV2Controller controller = UnitAccess.Instance.SV2Controller;
			await controller.ConfigureDebugOptionsAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, options);
		}

		/// <summary>
		/// Starts one debug-options task per unit right away and maps each task to the unit's
		/// friendly name for progress display. Callers await the keys; a failed call appears as
		/// IsSuccess false in the task result.
		/// </summary>
		public Dictionary<Task<TaskCompletionInfo>, TaskInfo> GetConfigureDebugOptionsTasks(ObservableCollection<Extio3SettingsViewModelBase> units, string debugOptions)
		{
			var taskInfoMap = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>(units.Count);

			try
			{
				SV2Controller controller = UnitAccess.Instance.SV2Controller;

				// For each selected unit
				foreach (Extio3SettingsViewModelBase unit in units)
				{
					Task<TaskCompletionInfo> task = Task.Run(async () =>
					{
						Result result = await controller.ConfigureDebugOptionsAsync(unit.CommonDeviceProperties.Uuid, unit.CommonDeviceProperties.Uri, debugOptions);
						return new TaskCompletionInfo
						{
							IsSuccess = result.IsSuccess,
							Details = result.Details,
						};
					});
					taskInfoMap.Add(task, new TaskInfo(unit.CommonDeviceProperties.FriendlyName));
				}
			}
			catch (OperationCanceledException)
			{
				Log.Debug("Debug option tasks operation cancelled.");
			}

			return taskInfoMap;
		}

		#region Events

		public event EventHandler<EventArgs> ChangeBegins;
		public event EventHandler<UnitOperationResultEventArgs> ChangeEnds;
		public event EventHandler<EventArgs> NotifyExternalSettingsChanged;
		public event EventHandler<EventArgs> PromptExternalSettingsChanged;
		/// <summary>
		/// Signal ViewModel that it needs to update its child
		/// Extio3SettingsViewModelBase settings.
		/// </summary>
		public event EventHandler<EventArgs> MultiPromptSettingsChanged;
		#endregion
		#region ViewModelBase overrides

		/// <summary>
		/// Activate this view model for a specific Extio 3 device.
		/// </summary>
		/// <param name="initialSnapshot"></param>
		/// <param name="windowControl"></param>
		/// <param name="updateActionStates"></param>
		public override void ActivateViewModel(UnitSnapshot initialSnapshot,
											   IMainWindowControl windowControl,
											   bool updateActionStates = true)
		{
			LatestSnapshot = initialSnapshot;
			MainWindowControl = windowControl;
			Context context = LatestSnapshot?.Context;

			// Initialize common data
			UnitComponents = context?.CommonInformation?.Components ?? UnitComponents.None;
			// CommonSettings is assumed non-null whenever a context exists.
			AudioCurrentlyDisabledOnDevice = context?.CommonSettings.DisableAudio ?? false;
			HdcpCurrentlyEnabledOnDevice = context?.CommonSettings.EnableHdcp ?? false;

			// Register this device to receive snapshot updates
			UnitDistributionCenter.Instance.RegisterUpdate(LatestSnapshot.Uuid, UnitSnapshotUpdateHandler);

			// Activate project's specific view models
			DateTimeViewModel.ActivateViewModel(initialSnapshot);
			StreamingSettingsViewModel.ActivateViewModel(initialSnapshot);
			NetworkViewModel.ActivateViewModel(initialSnapshot);
			HotKeysViewModel.ActivateViewModel(initialSnapshot, 
				(windowControl as MainWindowViewModel)?.Devices ?? new GroupSortedObservableCollection<DeviceTileViewModel>());

			// Activate file transfer view models.
			PrivateLogsFileDownloadViewModel.ActivateViewModel(initialSnapshot);
			PublicLogsFileDownloadViewModel.ActivateViewModel(initialSnapshot);
			AuditsFileDownloadViewModel.ActivateViewModel(initialSnapshot);

			//Activate syslog server settings view model
			SyslogServerViewModel.ActivateViewModel(initialSnapshot);

			// Flag that the monitor is active.
			MonitoringStarted = true;

			CanCancelApplyTokenSource = true;

			// Set the proper states for the main window actions
			UpdateMainWindowActionStates();
		}

		/// <summary>
		/// Un-Activate this view model. Unregister itself to receive snapshot updates.
		/// </summary>
		public override void DeactivateViewModel()
		{
			if (MonitoringStarted)
			{
				// Reset dialog controls
				MainWindowControl = null;

				// Unregister device updates
				UnitDistributionCenter.Instance.UnregisterUpdate(LatestSnapshot.Uuid, UnitSnapshotUpdateHandler);

				PrivateLogsFileDownloadViewModel.DeactivateViewModel();
				PublicLogsFileDownloadViewModel.DeactivateViewModel();
				AuditsFileDownloadViewModel.DeactivateViewModel();
				SyslogServerViewModel.DeactivateViewModel();

				NetworkViewModel.DeactivateViewModel();
				DateTimeViewModel.DeactivateViewModel();
				StreamingSettingsViewModel.DeactivateViewModel();
				HotKeysViewModel.DeactivateViewModel();

				MonitoringStarted = false;

				// Turned back on by ActivateViewModel and Reset.
				CanCancelApplyTokenSource = false;
			}
		}
		#endregion

		#region Synchronize object after ViewModel activation

		/// <summary>
		/// Update the UI content with the information about the Extio 3 device provided by the most
		/// recent snapshot.
		/// </summary>
		public virtual void Synchronize()
		{
			// Update shared data
			CommonDeviceProperties.UpdateDeviceInformation(LatestSnapshot, null);

			// Update local file download view model
			PrivateLogsFileDownloadViewModel.Synchronize(LatestSnapshot);
			PublicLogsFileDownloadViewModel.Synchronize(LatestSnapshot);
			AuditsFileDownloadViewModel.Synchronize(LatestSnapshot);

			Context context = LatestSnapshot?.Context;
			if (context != null)
			{
				// Update settings properties
				IsAppliance = context.CommonInformation?.IsAppliance ?? true;

				EnableWakeOnLan = context.CommonSettings.EnableWakeOnLan;

				DateTimeViewModel.Synchronize(LatestSnapshot);
				StreamingSettingsViewModel.Synchronize(LatestSnapshot);

				NetworkViewModel.Synchronize(LatestSnapshot);
				HotKeysViewModel.Synchronize(LatestSnapshot);
				Rs232ViewModel.Synchronize(LatestSnapshot);
				UsbSettingsViewModel.Synchronize(LatestSnapshot);
				SyslogServerViewModel.Synchronize(LatestSnapshot);



				// Accessibility is checked before the settings are assigned, so an absent device
				// closes the dialog first.
				UpdateAccessibility();
				AllowForceReboot = context.CommonSettings.AllowForceReboot;
				DisablePowerButton = context.CommonSettings.DisablePowerButton;
				PowerRecoveryPolicy = context.CommonSettings.PowerRecoveryPolicy;
				DisableAudio = context.CommonSettings.DisableAudio;
				EnableHdcp = context.CommonSettings.EnableHdcp;
				EnableAuditLogs = context.CommonSettings.EnableAuditLogs;
				AuditLogMinLevel = context.CommonSettings.AuditLogMinLevel;

				// Now that we're synced hook up to changes
				if (!synchronizationDone)
				{
					CommonDeviceProperties.SettingsChanged += SettingsChangedHandler;
					NetworkViewModel.SettingsChanged += SettingsChangedHandler;
					SyslogServerViewModel.SettingsChanged += SettingsChangedHandler;
					DateTimeViewModel.SettingsChanged += SettingsChangedHandler;
					Rs232ViewModel.SettingsChanged += SettingsChangedHandler;
					StreamingSettingsViewModel.SettingsChanged += SettingsChangedHandler;
					HotKeysViewModel.SettingsChanged += SettingsChangedHandler;
					UsbSettingsViewModel.SettingsChanged += SettingsChangedHandler;

					synchronizationDone = true;
				}
			}

			// Update common unit status information. This updates the UnitAccessibility
			UnitSnapshotUpdateHandler(LatestSnapshot, UnitSnapshotProgressType.UnknownProgress);
		}

		/// <summary>
		/// Force a reload of the configuration with the specified configuration
		///  and mark the view model as dirty.
		/// </summary>
		/// <param name="configuration"></param>
		/// <param name="selectedSettings"></param>
		public virtual void SelectConfiguration(ExportedConfiguration configuration,
												SettingsSelection     selectedSettings)
		{
			if (configuration?.SavedCommonSettings != null)
			{
				CommonSettings settings = configuration.SavedCommonSettings;

				if (selectedSettings.HasFlag(SettingsSelection.DateTime) && settings.TimeSettings != null)
				{
					DateTimeViewModel.SetTimeSettings(settings.TimeSettings);
				}

				if (selectedSettings.HasFlag(SettingsSelection.Network))
				{
					NetworkViewModel.EthernetInterface1ControlViewModel.IPv4UseDhcp =
						settings.FirstEthernetInterface?.IPv4Mode == IPv4Mode.Dhcp;
					NetworkViewModel.EthernetInterface2ControlViewModel.IPv4UseDhcp =
						settings.SecondEthernetInterface?.IPv4Mode == IPv4Mode.Dhcp;

					NetworkViewModel.EthernetInterface1ControlViewModel.IPv6UseDhcp =
						settings.FirstEthernetInterface?.IPv6Mode == IPv6Mode.Dhcp;
					NetworkViewModel.EthernetInterface2ControlViewModel.IPv6UseDhcp =
						settings.SecondEthernetInterface?.IPv6Mode == IPv6Mode.Dhcp;

					// An interface that the configuration does not hold keeps its current IP
					// configuration, as the lines above leave its other values.
					NetworkViewModel.SelectIpConfigurations(
						settings.FirstEthernetInterface?.IpConfiguration ?? NetworkViewModel.EthernetInterface1ControlViewModel.IpConfiguration,
						settings.SecondEthernetInterface?.IpConfiguration ?? NetworkViewModel.EthernetInterface2ControlViewModel.IpConfiguration);
					NetworkViewModel.EnableNetworkBonding = settings.EnableNetworkBonding;

					NetworkViewModel.EthernetInterface1ControlViewModel.MTU = settings.FirstEthernetInterface?.MTU;
					NetworkViewModel.EthernetInterface2ControlViewModel.MTU = settings.SecondEthernetInterface?.MTU;
					NetworkViewModel.EnableEapTls = settings.EnableEapTls;
					NetworkViewModel.EapolVersion = settings.EapolVersion;
				}

				if (selectedSettings.HasFlag(SettingsSelection.Other))
				{
					if (UnitComponents.HasFlag(UnitComponents.Power))
					{
						DisablePowerButton = settings.DisablePowerButton;
						PowerRecoveryPolicy = settings.PowerRecoveryPolicy;
					}

					if (UnitComponents.HasFlag(UnitComponents.Network))
					{
						EnableWakeOnLan = settings.EnableWakeOnLan;
						AllowForceReboot = settings.AllowForceReboot;
					}

					DisableAudio = settings.DisableAudio;
					EnableAuditLogs = settings.EnableAuditLogs;
					AuditLogMinLevel = settings.AuditLogMinLevel;

					if (UnitComponents.HasFlag(UnitComponents.HDCPEncryption))
					{
						EnableHdcp = settings.EnableHdcp;
					}

					if (SyslogServerViewModel.CertificatePresent)
					{
						SyslogServerViewModel.SetViewModelWithSettings(settings.SyslogServerSettings);
					}
				}

				// Common update whenever the underlying device state changes
				UpdateIsDirty();
				UpdateMainWindowActionStates();
			}
		}

		/// <summary>
		/// Write the devices settings from the view models.
		/// </summary>
		/// <param name="defaultConfiguration"></param>
		/// <returns></returns>
		public CommonSettings GetCommonSettings(bool defaultConfiguration)
		{
			Context context = LatestSnapshot.Context;

			if (context == null)
			{
				return null;
			}

			CommonSettings settings = new CommonSettings();

			// Write any common settings
			if (!defaultConfiguration)
			{
				settings.AllowForceReboot = AllowForceReboot;

				if (UnitComponents.HasFlag(UnitComponents.Power))
				{
					settings.DisablePowerButton = DisablePowerButton;
					settings.PowerRecoveryPolicy = PowerRecoveryPolicy;
				}

				if (UnitComponents.HasFlag(UnitComponents.Network))
				{
					settings.EnableWakeOnLan = EnableWakeOnLan;
				}

				settings.DisableAudio = DisableAudio;
				settings.EnableAuditLogs = EnableAuditLogs;
				settings.AuditLogMinLevel = AuditLogMinLevel;

				if (UnitComponents.HasFlag(UnitComponents.HDCPEncryption))
				{
					settings.EnableHdcp = EnableHdcp;
				}

				// Write this here so it is not erased.
				settings.EthernetInterface = new EthernetInterface(context.CommonSettings.EthernetInterface?.InterfaceID);
				settings.FirstEthernetInterface =
					new EthernetInterface(context.CommonSettings.FirstEthernetInterface?.InterfaceID);
				settings.SecondEthernetInterface =
					new EthernetInterface(context.CommonSettings.SecondEthernetInterface?.InterfaceID);

				// Persist network settings into the configuration
				NetworkViewModel.SetSettingsWithViewModel(settings, null);

				// Persist time settings into the configuration, keep DNS configuration as is
				settings.TimeSettings = new TimeSettings();
				DateTimeViewModel.SetTimeSettingsWithViewModel(settings.TimeSettings, true);

				settings.SyslogServerSettings = new SyslogServerSettings();
				SyslogServerViewModel.SetSettingsWithViewModel(settings.SyslogServerSettings);

			}

			return settings;
		}

		/// <summary>
		/// Re-initialize the valid of the view model to a neutral state.
		/// </summary>
		public virtual void Reset()
		{
			if (synchronizationDone)
			{
				// No need to listen to settings changed until setup with new data
				CommonDeviceProperties.SettingsChanged -= SettingsChangedHandler;
				NetworkViewModel.SettingsChanged -= SettingsChangedHandler;
				NetworkViewModel.Reset();
				DateTimeViewModel.SettingsChanged -= SettingsChangedHandler;
				DateTimeViewModel.Reset();
				Rs232ViewModel.SettingsChanged -= SettingsChangedHandler;
				Rs232ViewModel.Reset();
				StreamingSettingsViewModel.SettingsChanged -= SettingsChangedHandler;
				StreamingSettingsViewModel.Reset();
				HotKeysViewModel.SettingsChanged -= SettingsChangedHandler;
				HotKeysViewModel.Reset();

				UsbSettingsViewModel.SettingsChanged -= SettingsChangedHandler;
				UsbSettingsViewModel.Reset();
				SyslogServerViewModel.SettingsChanged -= SettingsChangedHandler;
				SyslogServerViewModel.Reset();
				
			}

			// Common settings
			DisablePowerButton = false;
			AllowForceReboot = false;
			UnitComponents = UnitComponents.None;
			PowerRecoveryPolicy = PowerRecoveryPolicy.None;
			DisableAudio = false;
			AudioCurrentlyDisabledOnDevice = false;
			EnableWakeOnLan = false;
			EnableAuditLogs = null;
			AuditLogMinLevel = null;
			IsAppliance = false;
			ConnectionChanging = false;

			// Common device data
			CommonDeviceProperties.FriendlyName = string.Empty;
			ConnectedDeviceUuid = string.Empty;
			ConnectedDeviceFriendlyName = string.Empty;
			ConnectionName = string.Empty;
			IsConnectedToDevice = false;
			CommonDeviceProperties.ProductName = string.Empty;

			InvalidProperties = InvalidProperty.None;
			HasInvalidSettings = false;
			HasMultiInvalidSettings = false;

			IsMultiUnitMaster = false;

			NetworkBandwidthTestInProgress = false;

			// Single setting
			synchronizationDone = false;
			ChangeInProgress = false;
			CanCancelApplyTokenSource = true;
			PendingNewSnapshot = null;
		}

		/// <summary>
		/// Clears every section choice, so a group apply modifies nothing until the user opts in.
		/// </summary>
		public void ResetMultiFlags()
		{
			ModifyDateTime = false;
			ModifyNetwork = false;
			ModifyOtherSettings = false;
			ModifyRS232 = false;
			ModifyTXEdidSettings = false;
			ModifyTXStreamingSettings = false;
			ModifyMonitorSettings = false;
			ModifyOsdSettings = false;
			ModifyUSBSettings = false;
			ModifyRXConnectionSettings = false;
			ModifyTXConnectionSettings =   false;
			ModifyAudioSettings = false;
			ModifyHotKeysSettings = false;
			ModifyManualTransmittersDiscoverySettings = false;

			ModifyRXAggregationsSettings = false;
		}

		/// <summary>
		/// Use LatestSnapshot to update the value from the device.
		/// Rebase the values on the device.
		/// If flag is true, Synchronize will be called to update all view model at once.
		/// </summary>
		/// <param name="synchronize"></param>
		public virtual void UpdateExternalChanges(bool synchronize)
		{
			if (PendingNewSnapshot != null)
			{
				SkipSynchronizationFromExternalUpdate = !synchronize;

				LatestSnapshot = PendingNewSnapshot;

				if (synchronize)
				{
					// Concat synchronization
					Synchronize();
				}
			}
		}

		/// <summary>
		/// Execute the apply action on the UI thread.
		/// </summary>
		public override void ExecuteApplyOnUIThread()
		{
			ExecuteChangeOnUIThread(new Func<Task<Result>>(ApplyAsync));
		}

		/// <summary>
		/// Execute the mode change action on the UI thread.
		/// </summary>
		public override void ExecuteChangeOperationalModeOnUIThread()
		{
			ExecuteChangeOnUIThread(new Func<Task<Result>>(ChangeOperationalModeAsync));
		}

		/// <summary>
		/// Execute the Rx Redundancy link action on the UI thread.
		/// </summary>
		public void ExecuteChangeLinkRedundancyOnUIThread()
		{
			// We don't cancel the tokenSource on this one
			CanCancelApplyTokenSource = false;
			ExecuteChangeOnUIThread(new Func<Task<Result>>(ChangeLinkRedundancyAsync));
		}

		/// <summary>
		/// Internally execute the application of the change, handle exceptions and return the call-based
		/// on the UI Thread.
		/// </summary>
		/// <param name="asyncFunc"></param>
		protected override async void ExecuteChangeOnUIThread(object asyncFunc)
		{
			// First signal to any interested component that we're starting the change
			ChangeBegins?.Invoke(this, EventArgs.Empty);

			Result result = null;

			try
			{
				// asyncFunc must be a Func<Task<Result>>. Any other type throws
				// InvalidCastException, which is reported through ChangeEnds like any other
				// failure.
				result = await ((Func<Task<Result>>)asyncFunc).Invoke();
			}
			catch (Exception e)
			{
				Log.Warn(e);
				ChangeEnds?.Invoke(this, new UnitOperationResultEventArgs(e));
				return;
			}

			// Signal to any interested component that we're done with the change
			ChangeEnds?.Invoke(this, new UnitOperationResultEventArgs(result));
		}
		
		/// <summary>
		/// Notify the user of an external change
		/// </summary>
		public void NotifyUserSettingsChanged()
		{
			NotifyExternalSettingsChanged?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Prompt the user of an external change.
		/// </summary>
		public void PromptUserSettingsChanged()
		{
			PromptExternalSettingsChanged?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Signal the multi-selection that its settings changed, when this is the master unit.
		/// </summary>
		public void MultiPromptChanged()
		{
			if (IsMultiUnitMaster)
			{
				MultiPromptSettingsChanged?.Invoke(this, new EventArgs());
			}
		}
		#endregion


		#region Common Device Actions

		/// <summary>
		/// Set device secret.
		/// </summary>
		/// <param name="secretType"></param>
		/// <param name="deviceSecret"></param>
		/// <param name="cancelToken"></param>
		/// <returns></returns>
		public async Task<Result> SetDeviceSecretAsync(DeviceSecretType secretType, string deviceSecret, CancellationToken cancelToken)
		{
			var controller = UnitAccess.Instance.SV2Controller;
			return await controller.SetDeviceSecretAsync(
				CommonDeviceProperties.Uuid,
				CommonDeviceProperties.Uri,
				secretType,
				deviceSecret,
				cancelToken);
		}

		/// <summary>
		/// Remove device secret.
		/// </summary>
		/// <param name="secretType"></param>
		/// <param name="cancelToken"></param>
		/// <returns></returns>
		public async Task<Result> RemoveDeviceSecretAsync(DeviceSecretType secretType, CancellationToken cancelToken)
		{
			var controller = UnitAccess.Instance.SV2Controller;
			return await controller.RemoveDeviceSecretAsync(
				CommonDeviceProperties.Uuid,
				CommonDeviceProperties.Uri,
				secretType,
				cancelToken);
		}
		#endregion

		#region Protected functions

		/// <summary>
		/// Ask the user for credentials when none are set on the controller.
		/// </summary>
		protected void EnsureCredentialsPresent()
		{
			// Used before device calls. The host window must be a MainWindowViewModel when
			// credentials are missing.
			if (!UnitAccess.Instance.SV2Controller.AreCredentialsSet)
			{
				(MainWindowControl as MainWindowViewModel).RequestCredentials();
			}
		}

		/// <summary>
		/// Decides whether a snapshot received during an apply ends the wait for address changes.
		/// Returns true when no apply is in progress, the snapshot has no context, or the device is
		/// absent; otherwise true only after it cancels ApplyCancelSource. A tracking slot left
		/// null counts as already settled, so an apply that changed only one interface waits on
		/// that interface alone.
		/// </summary>
		protected bool IPAddressChangeHandler(UnitSnapshot snapshot)
		{
			// When setting a new IP address, the component might come up first at 169.254.x.x and the second round will have 
			// the problem resolved. So we need to check the snapshot to make sure the IP address is indeed applied. 
			if (snapshot.Context != null  && snapshot.IsPresent && ChangeInProgress)
			{
				ApplyTracking firstInterfaceTracking = ApplyNetTrackingData;
				ApplyTracking secondInterfaceTracking = ApplyNetTrackingData1;
				ApplyTracking thirdInterfaceTracking = ApplyNetTrackingData2;

				bool isFirstInterfaceFirstSnapshotAfterApply = firstInterfaceTracking == null;
				bool isSecondInterfaceFirstSnapshotAfterApply = secondInterfaceTracking == null;
				bool isThirdInterfaceFirstSnapshotAfterApply = thirdInterfaceTracking == null;

				var commonSettings = snapshot.Context.CommonSettings;

				// Probe address
				EthernetInterface ethernetInterface = commonSettings.EthernetInterface;

				// Probe address
				EthernetInterface firstethernetInterface = commonSettings.FirstEthernetInterface;

				// Probe address
				EthernetInterface secondethernetInterface = commonSettings.SecondEthernetInterface;

				// The three tracking slots map in order to EthernetInterface,
				// FirstEthernetInterface and SecondEthernetInterface. If one of them is swapped,
				// the wait compares against the wrong interface.
				if (ethernetInterface != null && firstInterfaceTracking != null)
				{
					isFirstInterfaceFirstSnapshotAfterApply = IsFirstSnapshotAfterApply(ethernetInterface, firstInterfaceTracking);
				}

				if (firstethernetInterface != null && secondInterfaceTracking != null)
				{
					isSecondInterfaceFirstSnapshotAfterApply = IsFirstSnapshotAfterApply(firstethernetInterface, secondInterfaceTracking);
				}

				if (secondethernetInterface != null && thirdInterfaceTracking != null)
				{
					isThirdInterfaceFirstSnapshotAfterApply = IsFirstSnapshotAfterApply(secondethernetInterface, thirdInterfaceTracking);
				}

				// The apply is cancelled when every tracked interface reports its new values, or
				// when the device reports a pending reboot. Nothing is cancelled while
				// CanCancelApplyTokenSource is false, which is the case during a link redundancy
				// change.
				if (CanCancelApplyTokenSource &&
					((isFirstInterfaceFirstSnapshotAfterApply && isSecondInterfaceFirstSnapshotAfterApply && isThirdInterfaceFirstSnapshotAfterApply)
					|| snapshot.Context.General.IsRebootPending))
				{
					if (CanCancelApplyTokenSource)
					{
						ApplyCancelSource?.Cancel();
					}
					return true;
				}
			}
			else
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A snapshot with the matching UUID has been received. Update the device objects.
		/// </summary>
		/// <param name="snapshot"></param>
		/// <param name="progressType"></param>
		protected virtual void UnitSnapshotUpdateHandler(UnitSnapshot            snapshot,
														UnitSnapshotProgressType progressType)
		{
			// A null snapshot is ignored and keeps the previous LatestSnapshot.
			if (snapshot == null)
			{
				return;
			}

			// Update shared data
			CommonDeviceProperties.UpdateDeviceInformation(snapshot, this);

			// Store the snapshot as the last one
			LatestSnapshot = snapshot;
			if (snapshot.IsPresent)
			{
				// Reboot-needed compares the device against the user's choice. A missing context
				// compares null to a bool, which counts as needing a reboot.
				DisableAudioRebootNeeded = !(snapshot.Context?.CommonSettings.DisableAudio == DisableAudio);
				EnableHdcpRebootNeeded = !(snapshot.Context?.CommonSettings.EnableHdcp == EnableHdcp);
			}

			// Determines whether this snapshot creates any updates to the settings
			UpdateIsDirty();

			UpdateAccessibility();
		}

		/// <summary>
		/// Perform the validation of the properties modified by the users.
		/// </summary>
		protected virtual void UpdateHasInvalidSettings()
		{
			// Skipped during internal updates, because intermediate states would flag errors that
			// vanish once the update completes.
			if (IsInternalUpdateInProgress)
			{
				return;
			}

			InvalidProperty invalidProperties =
				InvalidProperty.None;

			// The friendly name is only validated for a single unit; a group has no single name.
			// Characters invalid in file names are rejected.
			if (this is not MultiExtio3SettingsViewModel)
			{
				if (string.IsNullOrWhiteSpace(CommonDeviceProperties.FriendlyName))
				{
					invalidProperties |= InvalidProperty.FriendlyName_Empty;
				}
				else if (CommonDeviceProperties.FriendlyName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
				{
					invalidProperties |= InvalidProperty.FriendlyName_InvalidChar;
				}
			}

			if (NetworkViewModel.HasInvalidSettings)
			{
				invalidProperties |= InvalidProperty.Network_HasInvalidSettings;
			}

			if (DateTimeViewModel.HasInvalidSettings)
			{
				invalidProperties |= InvalidProperty.DateTime_HasInvalidSettings;
			}

			if (Rs232ViewModel.HasInvalidSettings)
			{
				invalidProperties |= InvalidProperty.RS232_HasInvalidSettings;
			}

			if (StreamingSettingsViewModel.HasInvalidSettings)
			{
				invalidProperties |= InvalidProperty.Streaming_HasInvalidSettings;
			}

			if (HotKeysViewModel.HasInvalidSettings)
			{
				invalidProperties |= InvalidProperty.HotKeys_HasInvalidSettings;
			}

			if (SyslogServerViewModel.HasInvalidSettings)
			{ 
				invalidProperties |= InvalidProperty.SyslogServer_HasInvalidSettings;
			}

			InvalidProperties = invalidProperties;
			// HasInvalidSettings is set after InvalidProperties, because its setter refreshes
			// window actions that may read the flags.
			HasInvalidSettings = InvalidProperties != InvalidProperty.None;
		}

		/// <summary>
		/// Perform the validation of the properties modified by the users.
		/// </summary>
		protected virtual void UpdateHasWarningSettings()
		{
			WarningProperty warningProperties = WarningProperty.None;

			Context context = LatestSnapshot?.Context;
			CommonSettings settingsToApply = context?.CommonSettings;

			// No warnings are computed yet, so WarningProperties is always None.
			if (settingsToApply != null)
			{
			}

			WarningProperties = warningProperties;
			HasWarningSettings = WarningProperties != WarningProperty.None;
		}

		/// <summary>
		/// Enable or disable the relevant main window actions
		/// for the settings that this view model controls.
		/// </summary>
		protected virtual void UpdateMainWindowActionStates()
		{
			// No action in multi-selection
			if (IsMultiUnit)
			{
				return;
			}

			if (MainWindowControl != null &&
				MainWindowControl.CurrentlyDisplayedSettingPage == SettingPageCategory.SingleDevice)
			{
				// Apply requires pending changes that all validate; undo only requires pending
				// changes.
				MainWindowControl.IsApplyEnabled = IsDirty && !HasInvalidSettings;
				MainWindowControl.IsUndoChangesEnabled = IsDirty;
				MainWindowControl.IsCancelEnabled = true;
			}
		}

		/// <summary>
		/// Apply the network settings to the specified <see cref="EthernetInterface"/>
		/// with the view model properties.
		/// </summary>
		/// <param name="viewModel">view model to probe</param>
		/// <param name="ethernetInterface">Network interface to modify</param>
		/// <param name="tracking">Address change</param>
		protected bool ChangeNetworkSettings(EthernetControlViewModel viewModel,
											  EthernetInterface ethernetInterface,
											  out ApplyTracking tracking)
		{
			// Default
			tracking = null;

			if (viewModel == null ||
				ethernetInterface == null ||
				viewModel.InterfaceID != ethernetInterface.InterfaceID)
			{
				return false;
			}

			bool modified = false;

			// IpConfiguration and potentially address(es) changed
			if (viewModel.IsIpv6Available && ethernetInterface.IpConfiguration != viewModel.IpConfiguration)
			{
				modified = true;

				string address = string.Empty;

				ethernetInterface.IpConfiguration = viewModel.IpConfiguration;

				if (viewModel.IpConfiguration == IpConfiguration.IPv6Only) // v6
				{
					// Under DHCP the tracked address is empty, because the device picks its own
					// address. IsFirstSnapshotAfterApply then matches on mode instead.
					address = viewModel.IPv6UseDhcp
						? string.Empty
						: viewModel.Ipv6Address;
					ethernetInterface.Ipv6Address = viewModel.Ipv6Address;


					tracking = new ApplyTracking
					{
						NewIPv6Mode = ethernetInterface.IPv6Mode =
							viewModel.IPv6UseDhcp ? IPv6Mode.Dhcp : IPv6Mode.Static
					};

					UpdateIsDirty();
				}
				else
				{
					address = viewModel.IPv4UseDhcp
						? string.Empty
						: viewModel.Ipv4Address;
					ethernetInterface.Ipv4Address = viewModel.Ipv4Address;


					tracking = new ApplyTracking
					{
						NewIPv4Mode = ethernetInterface.IPv4Mode =
							viewModel.IPv4UseDhcp ? IPv4Mode.Dhcp : IPv4Mode.Static
					};

					UpdateIsDirty();
				}

				tracking.NewAddress = address;
				tracking.NewIpConfiguration = viewModel.IpConfiguration;
			}
			else if (ethernetInterface.IPv4Mode != (viewModel.IPv4UseDhcp ? IPv4Mode.Dhcp : IPv4Mode.Static) ||
				ethernetInterface.Ipv4Address != viewModel.Ipv4Address)
			{
				modified = true;

				string address = viewModel.IPv4UseDhcp
					? string.Empty
					: viewModel.Ipv4Address;
				ethernetInterface.Ipv4Address = viewModel.Ipv4Address;

				tracking = new ApplyTracking
				{
					NewAddress = address,
					NewIPv4Mode = ethernetInterface.IPv4Mode =
						viewModel.IPv4UseDhcp ? IPv4Mode.Dhcp : IPv4Mode.Static
				};
				UpdateIsDirty();
			}
			// only change ipv6
			else if (viewModel.IsIpv6Available)
			{
				if (ethernetInterface.IPv6Mode != (viewModel.IPv6UseDhcp ? IPv6Mode.Dhcp : IPv6Mode.Static) ||
					ethernetInterface.Ipv6Address != viewModel.Ipv6Address)
				{
					modified = true;

					string address = viewModel.IPv6UseDhcp
						? string.Empty
						: viewModel.Ipv6Address;
					ethernetInterface.Ipv6Address = viewModel.Ipv6Address;

					tracking = new ApplyTracking
					{
						NewAddress = address,
						NewIPv6Mode = ethernetInterface.IPv6Mode =
							viewModel.IPv6UseDhcp ? IPv6Mode.Dhcp : IPv6Mode.Static
					};
					UpdateIsDirty();
				}
			}

			// MTU is compared independently of the address branches. It reuses the tracking
			// created above, or creates a fresh one carrying only NewMTU.
			if (viewModel.MTU.HasValue)
			{
				if (ethernetInterface.MTU != viewModel.MTU)
				{
					modified = true;

					ethernetInterface.MTU = viewModel.MTU;

					if (tracking == null)
					{
						tracking = new ApplyTracking();
					}

					tracking.NewMTU = ethernetInterface.MTU.Value;
				}
			}
			return modified;
		}

		/// <summary>
		/// Take proper action when the main window must be updated from a change to
		/// <see cref="CommonDeviceProperties.Accessibility"/>
		/// </summary>
		protected void UpdateAccessibility()
		{
			//
			// If any value suggests, aborted operation, close the dialog.
			//
			if (CommonDeviceProperties.Accessibility != Accessibility.Accessible &&
				CommonDeviceProperties.Accessibility != Accessibility.PresentSlowToRespond)
			{
				MainWindowControl?.InvokeCancel();
			}
		}

		/// <summary>
		/// Perform the validation of the properties modified by the users, and applied
		/// this knowledge to the action states of the main window.
		/// </summary>
		protected virtual void UpdateHasMultiInvalidSettings()
		{
			if (IsInternalUpdateInProgress)
			{
				return;
			}
			InvalidProperty invalidProperties = InvalidProperties;

			if (!ModifyNetwork)
			{
				invalidProperties &= ~InvalidProperty.Network_HasInvalidSettings;
			}

			if (!ModifyDateTime)
			{
				invalidProperties &= ~InvalidProperty.DateTime_HasInvalidSettings;
			}

			if (!ModifyTXStreamingSettings)
			{
				invalidProperties &= ~InvalidProperty.Streaming_HasInvalidSettings;
			}

			if (!ModifyHotKeysSettings)
			{
				invalidProperties &= ~InvalidProperty.HotKeys_HasInvalidSettings;
			}

			// Check for aggregation settings (Rx-only)
			if (this is MultiExtio3SettingsViewModel multiExtio3SettingsViewModel)
			{
				if (multiExtio3SettingsViewModel.ActiveViewModel is RxSettingsViewModel rxSettingsViewModel)
				{
					if (!rxSettingsViewModel.ModifyRXAggregationsSettings)
					{
						invalidProperties &= ~InvalidProperty.Aggregations_HasInvalidSettings;
					}
					// A valid physical monitor layout clears the layout-changed flag, so only an
					// invalid layout blocks the group apply.
					if (rxSettingsViewModel.IsPhysicalMonitorsLayoutValid)
					{
						invalidProperties &= ~InvalidProperty.MultipityMonitorEmulationLayout_HasBeenChanged;
					}
				}
			}

			HasMultiInvalidSettings = invalidProperties != InvalidProperty.None;

			UpdateMainWindowActionStates();
		}


		/// <summary>
		/// Check the modified settings to see whether it is different from the device settings.
		/// </summary>
		/// <param name="snapshot"></param>
		/// <returns></returns>
		protected virtual bool AreSettingsDirty(UnitSnapshot snapshot)
		{
			return AreBaseSettingsDirty(snapshot,
				out _, out _, out _, out _, out _, out _);
		}

		/// <summary>
		/// Compares the current UI values against the snapshot's settings and reports each group.
		/// All outputs are false, and the result is false, when the snapshot has no settings.
		/// </summary>
		protected bool AreBaseSettingsDirty(UnitSnapshot snapshot,
											 out bool isOtherSettingsDirty,
											 out bool isNetworkSettingsDirty,
											 out bool isDateTimeSettingsDirty,
											 out bool isRS232SettingsDirty,
											 out bool isStreamingSettingsDirty,
											 out bool isHotKeysDirty)
		{

			// Reset all dirty flags
			isOtherSettingsDirty = false;
			isNetworkSettingsDirty = false;
			isDateTimeSettingsDirty = false;
			isRS232SettingsDirty = false;
			isStreamingSettingsDirty = false;
			isHotKeysDirty = false;

			CommonSettings settings = snapshot?.Context?.CommonSettings;
			if (settings != null)
			{
				bool isGeneralSettingsDirty =
					CommonDeviceProperties.FriendlyName != settings.FriendlyName;

				// Check against persisted settings
				bool isSyslogSettingsDirty = SyslogServerViewModel.AreSettingsDirty(snapshot?.Context?.CommonSettings?.SyslogServerSettings);

				// These fields are compared regardless of UnitComponents, although
				// GetCommonSettings only writes some of them when the component exists.
				isOtherSettingsDirty =
					AllowForceReboot != settings.AllowForceReboot ||
					DisablePowerButton != settings.DisablePowerButton ||
					PowerRecoveryPolicy != settings.PowerRecoveryPolicy ||
					DisableAudio != settings.DisableAudio ||
					EnableHdcp != settings.EnableHdcp ||
					EnableAuditLogs != settings.EnableAuditLogs ||
					AuditLogMinLevel != settings.AuditLogMinLevel ||
					isSyslogSettingsDirty;

				// Wake-on-LAN counts only on units with a network component, and only when nothing
				// else already made the group dirty.
				if (!isOtherSettingsDirty && UnitComponents.HasFlag(UnitComponents.Network))
				{
					isOtherSettingsDirty = EnableWakeOnLan != settings.EnableWakeOnLan;
				}

				isNetworkSettingsDirty = NetworkViewModel.AreSettingsDirty(snapshot);
				isDateTimeSettingsDirty = DateTimeViewModel.AreSettingsDirty(snapshot);
				isRS232SettingsDirty = Rs232ViewModel.AreSettingsDirty(snapshot);
				isStreamingSettingsDirty = StreamingSettingsViewModel.AreSettingsDirty(snapshot);
				isHotKeysDirty = HotKeysViewModel.AreSettingsDirty(snapshot);

				return isGeneralSettingsDirty ||
						isNetworkSettingsDirty ||
						isOtherSettingsDirty ||
						isRS232SettingsDirty ||
						isDateTimeSettingsDirty ||
						isStreamingSettingsDirty ||
						isHotKeysDirty;
			}

			return false;
		}

		/// <summary>
		/// Apply the time change as per user settings.
		/// </summary>
		/// <param name="controller"></param>
		/// <param name="cancelToken"></param>
		/// <returns></returns>
		protected async Task<Result> ChangeTimeAsync(SV2Controller controller,
													  CancellationToken cancelToken)
		{
			// A null controller returns InvalidValue instead of throwing.
			if (controller == null)
			{
				return new Result(ResultValue.InvalidValue, nameof(ChangeTimeAsync), "controller");
			}

			Result timeResult;
			try
			{
				timeResult = await DateTimeViewModel.
					ProcessTimeAdjustAsync(CommonDeviceProperties.Uuid, CommonDeviceProperties.Uri, cancelToken, controller)
					.ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				timeResult = new Result(ResultValue.Timeout, nameof(ChangeTimeAsync), "Timeout");
			}

			return timeResult;
		}
		#endregion

		#region Private functions

		/// <summary>
		/// Every child change recomputes dirty and validity. A change from a NIC also re-evaluates
		/// whether DNS is set, because time settings depend on both NICs.
		/// </summary>
		private void SettingsChangedHandler(object sender, EventArgs e)
		{
			UpdateIsDirty();
			UpdateHasInvalidSettings();

			// Enabling/disabling DNS should be synchronized according to the settings of NIC1 and NIC2
			if (sender is EthernetControlViewModel)
			{
				DateTimeViewModel.UpdateIsDnsSetInSettings(NetworkViewModel.EthernetInterface1ControlViewModel,
															NetworkViewModel.EthernetInterface2ControlViewModel);
			}
		}

		private bool IsFirstSnapshotAfterApply(EthernetInterface ethernetInterface, ApplyTracking tracking)
		{
			// Check ipv6 and ipv4
			if (!string.IsNullOrWhiteSpace(tracking.NewAddress))
			{
				return (ethernetInterface.Ipv4Address == tracking.NewAddress && ethernetInterface.IPv4Mode == tracking.NewIPv4Mode)
					|| (ethernetInterface.Ipv6Address == tracking.NewAddress && ethernetInterface.IPv6Mode == tracking.NewIPv6Mode);
			}
			else if (ethernetInterface.MTU != null && tracking.NewMTU != 0)
			{
				return ethernetInterface.MTU == tracking.NewMTU;
			}
			else
			{
				// Any single matching field satisfies this fallback, so a mode-only change counts
				// as applied once the mode or IP configuration agrees.
				return tracking.NewIpConfiguration == ethernetInterface.IpConfiguration || ethernetInterface.IPv4Mode == tracking.NewIPv4Mode || ethernetInterface.IPv6Mode == tracking.NewIPv6Mode;
			}
		}

		/// <summary>
		/// Change link redundancy setting per user's request.
		/// </summary>
		/// <returns></returns>
		private async Task<Result> ChangeLinkRedundancyAsync()
		{
			SV2Controller controller = UnitAccess.Instance.SV2Controller;
			Context context = LatestSnapshot.Context;
			if (context == null ||
				context.CommonInformation == null ||
				context.CommonSettings == null)
			{
				return new Result(ResultValue.PreConditionFailed);
			}

			if (LatestSnapshot.UserPrivileges != null && !LatestSnapshot.UserPrivileges.IsAdmin)
			{
				return new Result(ResultValue.AccessDeniedForRole, LatestSnapshot.Uuid);
			}

			ChangeInProgress = true;
			try
			{
				Result result = new Result(ResultValue.Success);

				ApplyCancelSource = new CancellationTokenSource();
				var cancelToken = ApplyCancelSource.Token;

				// A unit in RedundancyBackup mode is left untouched, and the call reports success
				// without sending anything.
				if (context.CommonInformation.OperationalMode != OperationalMode.RedundancyBackup)
				{
					CommonDeviceProperties deviceProperties = CommonDeviceProperties;
					CommonSettings newSettings = context.CommonSettings.DeepClone() as CommonSettings;

					newSettings.EnableNetworkBonding = !newSettings.EnableNetworkBonding;
					try
					{
						(result, _) = await controller.SetSettingsAsync(
							deviceProperties.Uuid,
							deviceProperties.Uri,
							deviceProperties.Urn,
							newSettings,
							null,
							null,
							cancelToken);
					}
					catch (Exception e)
					{
						// Any failure of the set call is reported as Timeout, carrying the
						// exception text.
						result = new Result(ResultValue.Timeout, nameof(ApplyAsync), e.ToString()?.Trim());
					}
				}
				return result;
			}
			catch (OperationCanceledException)
			{
				return new Result(ResultValue.Success);
			}
			finally
			{
				// ChangeInProgress is cleared on every exit path, so IPAddressChangeHandler stops
				// tracking once this returns.
				ChangeInProgress = false;
			}
		}
		#endregion
	}
}
