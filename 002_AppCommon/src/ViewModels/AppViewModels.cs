using Autofac;
using AppCommon.Util;
using KVMClient;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;
using AppCommon;

namespace AppCommon.ViewModels
{
    #region -Interfaces- //

    /// <summary>
    /// AggregationComponentType
    /// </summary>
    public enum AggregationComponentType
    {
        /// <summary>
        /// Audio
        /// </summary>
        Audio,
        /// <summary>
        /// Transmitter
        /// </summary>
        Transmitter,
        /// <summary>
        /// RS232
        /// </summary>
        RS232
    }

    /// <summary>
    /// IAggregationComponent interface
    /// </summary>
    public interface IAggregationComponent
    {
        /// <summary>
        /// Gets or sets the component type
        /// </summary>
        AggregationComponentType Type { get; set; }
        /// <summary>
        /// Deactivates the view model
        /// </summary>
        void DeactivateViewModel();
        /// <summary>
        /// Updates the component from the given aggregation source
        /// </summary>
        /// <param name="aggregationSource">The aggregation source</param>
        void Update(RxAggregationSourceViewModel aggregationSource);
    }

    /// <summary>
    /// IIOPortInfo interface
    /// </summary>
    public interface IIOPortInfo
    {
        /// <summary>
        /// Gets or sets the port name
        /// </summary>
        string PortName { get; set; }
        /// <summary>
        /// Gets the port index
        /// </summary>
        int PortIndex { get; }
        /// <summary>
        /// Gets or sets a value indicating whether a signal is present
        /// </summary>
        bool IsSignalPresent { get; set; }
    }

    /// <summary>
    /// IMainWindowControlInterface
    /// </summary>
    public interface IMainWindowControl
    {
        /// <summary>
        /// Event for adding a new device
        /// </summary>
        event EventHandler<AppAndDevice.EventArgs<string>> AddingNewDevice;

        /// <summary>
        /// Event for removing a device
        /// </summary>
        event EventHandler<AppAndDevice.EventArgs<string>> DeviceRemoved;

        /// <summary>
        /// Gets or sets a value indicating whether apply button is enabled
        /// </summary>
        bool IsApplyEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether undo changes button is enabled
        /// </summary>
        bool IsUndoChangesEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether cancel button is enabled
        /// </summary>
        bool IsCancelEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating what setting page is currently displayed
        /// </summary>
        SettingPageCategory CurrentlyDisplayedSettingPage { get; set; }
        /// <summary>
        /// Invokes the cancel method
        /// </summary>
        void InvokeCancel();

        /// <summary>
        /// Enables or disables the apply button
        /// </summary>
        /// <param name="enable">true to enable</param>
        void EnableApply(bool enable);

        /// <summary>
        /// Enables or disables the cancel button
        /// </summary>
        /// <param name="enable">true to enable</param>
        void EnableCancel(bool enable);
    }

    /// <summary>
    /// IMultiUnitInterface
    /// </summary>
    public interface IMultiUnit
    {
        /// <summary>
        /// Gets or sets the list of units from multi unit tab.
        /// </summary>
        ObservableCollection<Extio3SettingsViewModelBase> Units { get; set; }
    }

    /// <summary>
    /// IOEdidState
    /// </summary>
    public enum IOEdidState
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 动态
        /// </summary>
        Dynamic = 1,
        /// <summary>
        /// 固定模拟连接显示器
        /// </summary>
        FixedWithMonitor = 2,
        /// <summary>
        /// 固定模拟没有连接显示器
        /// </summary>
        FixedNoMonitor = 3
    }

    /// <summary>
    /// ISettingsRequestBase interface
    /// </summary>
    public interface ISettingsRequestBase
    {
        /// <summary>
        /// Gets or sets the Uuid
        /// </summary>
        string Uuid { get; set; }
        /// <summary>
        /// Gets or sets the Unit URI
        /// </summary>
        Uri Uri { get; set; }
    }

    /// <summary>
    /// IUnitInfoInterface
    /// </summary>
    public interface IUnitInfo
    {
        /// <summary>
        /// Gets or sets the Uuid
        /// </summary>
        string Uuid { get; set; }
        /// <summary>
        /// Gets or sets the Unit URI
        /// </summary>
        UnitUri Uri { get; set; }
    }

    #endregion Interfaces

    #region -Enums- //

    /// <summary>
    /// AudioSourceSelection enum
    /// </summary>
    public enum AudioSourceSelection
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Input 0
        /// </summary>
        Input0 = 1,
        /// <summary>
        /// Input 1
        /// </summary>
        Input1 = 2,
        /// <summary>
        /// Input 2
        /// </summary>
        Input2 = 3,
        /// <summary>
        /// Input 3
        /// </summary>
        Input3 = 4
    }

    /// <summary>
    /// InvalidProperty enum
    /// </summary>
    [Flags]
    public enum InvalidProperty
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// FriendlyName is empty
        /// </summary>
        FriendlyName_Empty = 1 << 0,
        /// <summary>
        /// FriendlyName has invalid char
        /// </summary>
        FriendlyName_InvalidChar = 1 << 1,
        /// <summary>
        /// Pipeline section has at least 1 invalid setting
        /// </summary>
        Pipeline_HasInvalidSettings = 1 << 2,
        /// <summary>
        /// DateTime section has at least 1 invalid setting
        /// </summary>
        DateTime_HasInvalidSettings = 1 << 7,
        /// <summary>
        /// Network section has at least 1 invalid setting
        /// </summary>
        Network_HasInvalidSettings = 1 << 8,
        /// <summary>
        /// RS232 section has at least 1 invalid setting
        /// </summary>
        RS232_HasInvalidSettings = 1 << 9,
        /// <summary>
        /// Streaming section has at least 1 invalid setting
        /// </summary>
        Streaming_HasInvalidSettings = 1 << 10,
        /// <summary>
        /// HotKeys section has at least 1 invalid setting
        /// </summary>
        HotKeys_HasInvalidSettings = 1 << 11,
        /// <summary>
        /// EDID section has at least 1 invalid setting
        /// </summary>
        EDID_HasInvalidSettings = 1 << 12,
        /// <summary>
        /// Connection section has at least 1 invalid setting
        /// </summary>
        Connection_HasInvalidSettings = 1 << 13,
        /// <summary>
        /// Aggregations section has at least 1 invalid setting
        /// </summary>
        Aggregations_HasInvalidSettings = 1 << 14,
        /// <summary>
        /// MultiRx Aggregations section has at least 1 invalid setting
        /// </summary>
        MultiRxAggregations_HasInvalidSettings = 1 << 15,
        /// <summary>
        /// Monitors section has at least 1 invalid setting
        /// </summary>
        Monitors_HasInvalidSettings = 1 << 16,
        /// <summary>
        /// OSD section has at least 1 invalid setting
        /// </summary>
        OSD_HasInvalidSettings = 1 << 17,
        /// <summary>
        /// Syslog Server section has at least 1 invalid setting
        /// </summary>
        SyslogServer_HasInvalidSettings = 1 << 18,
        /// <summary>
        /// DateTime section of a multi-unit edit has at least 1 invalid setting
        /// </summary>
        MultiDateTime_HasInvalidSettings = 1 << 19,
        /// <summary>
        /// Multiple monitor emulation layout has been changed and is not yet a valid layout
        /// </summary>
        MultipityMonitorEmulationLayout_HasBeenChanged = 1 << 20
    }

    #endregion Enums

    /// <summary>
    /// Settings selection.
    /// </summary>
    [Flags]
    public enum SettingsSelection
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Connection
        /// </summary>
        Connection = 1 << 0,
        /// <summary>
        /// Monitors
        /// </summary>
        Monitors = 1 << 1,
        /// <summary>
        /// USB
        /// </summary>
        USB = 1 << 2,
        /// <summary>
        /// Audio
        /// </summary>
        Audio = 1 << 3,
        /// <summary>
        /// Network
        /// </summary>
        Network = 1 << 4,
        /// <summary>
        /// DateTime
        /// </summary>
        DateTime = 1 << 5,
        /// <summary>
        /// RS232
        /// </summary>
        RS232 = 1 << 6,
        /// <summary>
        /// Other
        /// </summary>
        Other = 1 << 7,
        /// <summary>
        /// KeyboardShortcuts
        /// </summary>
        KeyboardShortcuts = 1 << 8,
        /// <summary>
        /// EDID
        /// </summary>
        EDID = 1 << 9,
        /// <summary>
        /// Streaming
        /// </summary>
        Streaming = 1 << 10,
        /// <summary>
        /// ManualDiscovery
        /// </summary>
        ManualDiscovery = 1 << 11,
        /// <summary>
        /// Aggregations
        /// </summary>
        Aggregations = 1 << 12,
        /// <summary>
        /// OSD
        /// </summary>
        OSD = 1 << 13
    }

    /// <summary>
    /// BitrateControl enum
    /// </summary>
    public enum BitrateControl
    {
        /// <summary>
        /// VBR
        /// </summary>
        VBR = 1,
        /// <summary>
        /// CBR
        /// </summary>
        CBR = 2
    }

    /// <summary>
    /// LevelH264 enum
    /// </summary>
    public enum LevelH264
    {
        /// <summary>
        /// Level 1
        /// </summary>
        Level_1 = 0,
        /// <summary>
        /// Level 1B
        /// </summary>
        Level_1B = 1,
        /// <summary>
        /// Level 1.1
        /// </summary>
        Level_1_1 = 2,
        /// <summary>
        /// Level 1.2
        /// </summary>
        Level_1_2 = 3,
        /// <summary>
        /// Level 1.3
        /// </summary>
        Level_1_3 = 4,
        /// <summary>
        /// Level 2
        /// </summary>
        Level_2 = 5,
        /// <summary>
        /// Level 2.1
        /// </summary>
        Level_2_1 = 6,
        /// <summary>
        /// Level 2.2
        /// </summary>
        Level_2_2 = 7,
        /// <summary>
        /// Level 3
        /// </summary>
        Level_3 = 8,
        /// <summary>
        /// Level 3.1
        /// </summary>
        Level_3_1 = 9,
        /// <summary>
        /// Level 3.2
        /// </summary>
        Level_3_2 = 10,
        /// <summary>
        /// Level 4
        /// </summary>
        Level_4 = 11,
        /// <summary>
        /// Level 4.1
        /// </summary>
        Level_4_1 = 12,
        /// <summary>
        /// Level 4.2
        /// </summary>
        Level_4_2 = 13,
        /// <summary>
        /// Level 5
        /// </summary>
        Level_5 = 14,
        /// <summary>
        /// Level 5.1
        /// </summary>
        Level_5_1 = 15,
        /// <summary>
        /// Level 5.2
        /// </summary>
        Level_5_2 = 16,
        /// <summary>
        /// Invalid
        /// </summary>
        Level_Invalid = 17
    }

    /// <summary>
    /// MaxNetworkBandwidth enum
    /// </summary>
    public enum MaxNetworkBandwidth
    {
        /// <summary>
        /// unintitalized
        /// </summary>
        Uninitialized = 0,
        /// <summary>
        /// Bandwidth 15Mbps
        /// </summary>
        Bandwidth_15Mbps = 15,
        /// <summary>
        /// Bandwidth 30Mbps
        /// </summary>
        Bandwidth_30Mbps = 30,
        /// <summary>
        /// Bandwidth 45Mbps
        /// </summary>
        Bandwidth_45Mbps = 45,
        /// <summary>
        /// Bandwidth 50Mbps
        /// </summary>
        Bandwidth_50Mbps = 50,
        /// <summary>
        /// Bandwidth 60Mbps
        /// </summary>
        Bandwidth_60Mbps = 60,
        /// <summary>
        /// Bandwidth 90Mbps
        /// </summary>
        Bandwidth_90Mbps = 90,
        /// <summary>
        /// Bandwidth 100Mbps
        /// </summary>
        Bandwidth_100Mbps = 100,
        /// <summary>
        /// Bandwidth 120Mbps
        /// </summary>
        Bandwidth_120Mbps = 120,
        /// <summary>
        /// Bandwidth 150Mbps
        /// </summary>
        Bandwidth_150Mbps = 150,
        /// <summary>
        /// Bandwidth 175Mbps
        /// </summary>
        Bandwidth_175Mbps = 175,
        /// <summary>
        /// Bandwidth 180Mbps
        /// </summary>
        Bandwidth_180Mbps = 180,
        /// <summary>
        /// Bandwidth 200Mbps
        /// </summary>
        Bandwidth_200Mbps = 200,
        /// <summary>
        /// Bandwidth 240Mbps
        /// </summary>
        Bandwidth_240Mbps = 240,
        /// <summary>
        /// Bandwidth 300Mbps
        /// </summary>
        Bandwidth_300Mbps = 300,
        /// <summary>
        /// Bandwidth 350Mbps
        /// </summary>
        Bandwidth_350Mbps = 350,
        /// <summary>
        /// Bandwidth 400Mbps
        /// </summary>
        Bandwidth_400Mbps = 400,
    }

    /// <summary>
    /// UnitDiscoveryResult enum
    /// </summary>
    public enum UnitDiscoveryResult
    {
        /// <summary>
        /// No Unit foundt
        /// </summary>
        NoUnitFound,
        /// <summary>
        /// Unit found
        /// </summary>
        FoundUnit,
        /// <summary>
        /// Unit found but already added
        /// </summary>
        FoundUnitAlreadyAdded,
        /// <summary>
        /// Unit found is recovered
        /// </summary>
        FoundUnitRecovered,
        /// <summary>
        /// Unit found but its IP changed
        /// </summary>
        FoundUnitIPChanged
    }

    /// <summary>
    /// PasswordOperationOption enum
    /// </summary>
    public enum PasswordOperationOption
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// update all selected units
        /// </summary>
        UpdateIncludeUnitsWithDefaultPassword,
        /// <summary>
        /// update only units with default password
        /// </summary>
        UpdateUnitsWithDefaultPasswordOnly
    }

    /// <summary>
    /// Unit to update and the progress type
    /// </summary>
    /// <param name="unitSnapshot">UnitSnapshot type</param>
    /// <param name="progressType">UnitSnapshotProgressType type</param>
    public delegate void UpdateDel(UnitSnapshot unitSnapshot, UnitSnapshotProgressType progressType);

    /// <summary>
    /// Rx unit source type
    /// </summary>
    public enum RxSourceType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// TX Board
        /// </summary>
        TxBoard,
        /// <summary>
        /// TX Appliance
        /// </summary>
        TxAppliance,
        /// <summary>
        /// Aggregation
        /// </summary>
        Aggregation,
        /// <summary>
        /// No source.
        /// </summary>
        NoSource,
        /// <summary>
        /// Dynamic Tx
        /// </summary>
        Dynamic,
        /// <summary>
        /// Tiled Tx
        /// </summary>
        Tiled,
        /// <summary>
        /// Generic Tx
        /// </summary>
        GenericTx,
        /// <summary>
        /// OEM source
        /// </summary>
        OEM,
        /// <summary>
        /// Multi-viewer
        /// </summary>
        MultiViewer,
        /// <summary>
        /// Transparent region
        /// </summary>
        Transparent,
        /// <summary>
        /// Input selection
        /// </summary>
        InputSelection
    }

    /// <summary>
    /// State of Rx and Tx
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Unknown if state is not yet initialized
        /// </summary>
        Unknown,
        /// <summary>
        /// No input state
        /// </summary>
        NoInput,
        /// <summary>
        /// State if Ready to connect.
        /// </summary>
        Ready,
        /// <summary>
        /// connected state
        /// </summary>
        Started,
        /// <summary>
        /// In error state
        /// </summary>
        InError
    }

    /// <summary>
    /// MenuType enum
    /// </summary>
    public enum MenuType
    {
        /// <summary>
        /// About menu
        /// </summary>
        About,
        /// <summary>
        /// Main Window menu
        /// </summary>
        MonitoringView,
        /// <summary>
        /// Options menu
        /// </summary>
        Options,
        /// <summary>
        /// Security menu
        /// </summary>
        Security,
        /// <summary>
        /// Debug menu: Add Devices
        /// </summary>
        DebugAddDevices,
        /// <summary>
        /// Debug menu: Simulate Add Device
        /// </summary>
        SimulateAddDevice,
        /// <summary>
        /// Debug menu: Simulate Remove Device
        /// </summary>
        SimulateRemoveDevice,
        /// <summary>
        /// Debug menu: Simulate Update device within our database - use device info to determine if the service should add/remove device from our database list  
        /// </summary>
        SimulateUpdates
    }

    /// <summary>
    /// SettingPageCategory enum
    /// </summary>
    public enum SettingPageCategory
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// Single device settings available
        /// </summary>
        SingleDevice,
        /// <summary>
        /// Multiple devices settings available
        /// </summary>
        MultipleDevice,
        /// <summary>
        /// White list settings available
        /// </summary>
        WhiteList,
        /// <summary>
        /// User Management settings available
        /// </summary>
        UserManagement,
    }

    /// <summary>
    /// UserManagementSelectionType enum
    /// </summary>
    public enum UserManagementSelectionType
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// Current logged in administrator
        /// </summary>
        CurrentAdmin,
        /// <summary>
        /// Local user
        /// </summary>
        LocalUser,
        /// <summary>
        /// Multi user
        /// </summary>
        MultiUser,
        /// <summary>
        /// Domain user
        /// </summary>
        DomainUser,
        /// <summary>
        /// No privilege
        /// </summary>
        NoPrivilege
    }

    /// <summary>
    /// OSDControl enum
    /// </summary>
    public enum OSDControl
    {
        /// <summary>
        /// Uninitializaed
        /// </summary>
        Uninitialized = 0,
        /// <summary>
        /// Full control
        /// </summary>
        Full = 1,
        /// <summary>
        /// Full control with minimized details
        /// </summary>
        FullWithMinimizedDetails = 2,
        /// <summary>
        /// Disabled OSD
        /// </summary>
        Disabled = 3
    }
}
