using System;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;
using DeviceType = Extio3.Types.DeviceType;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Values shared by every view of a unit: identity, name, type, firmware, reachability and
    /// the last known load and temperature.
    /// </summary>
    public class CommonDeviceProperties : ObservableObject
    {
        #region Fields

        private string uuid = string.Empty;
        private UnitUri uri;
        private string urn = string.Empty;
        private string friendlyName = string.Empty;
        private string productName = string.Empty;
        private string ipAddress = string.Empty;
        private string firmwareVersion = string.Empty;
        private string decoratedFirmwareVersion = string.Empty;
        private string time = string.Empty;
        private int avProcRevision;
        private DeviceType deviceType;
        private DetailedDeviceType detailedDeviceType;
        private Accessibility accessibility = Accessibility.Unknown;
        private UnitResponsiveness unitResponsiveness;
        private DevicePermissions permissions = DevicePermissions.Unknown;
        private bool isAdmin;
        private float processUsage = float.NaN;
        private float cpuUsage = float.NaN;
        private double mostExtremeTemperatureInCelcius = double.NaN;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a value that the user edits (the friendly name) changes.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        /// <summary>
        /// Raised when <see cref="Accessibility"/> of any unit changes; the sender is the unit's properties.
        /// </summary>
        public static event EventHandler<AccessibilityChangedEventArgs> AccessibilityChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the unit's uuid.
        /// </summary>
        public string Uuid
        {
            get => uuid;
            set => SetField(ref uuid, value);
        }

        /// <summary>
        /// Gets or sets the unit's URI.
        /// </summary>
        public UnitUri Uri
        {
            get => uri;
            set => SetField(ref uri, value);
        }

        /// <summary>
        /// Gets or sets the unit's URN (its kind of unit).
        /// </summary>
        public string Urn
        {
            get => urn;
            set => SetField(ref urn, value);
        }

        /// <summary>
        /// Gets or sets the friendly name. A change raises <see cref="SettingsChanged"/>.
        /// </summary>
        public string FriendlyName
        {
            get => friendlyName;
            set
            {
                if (SetField(ref friendlyName, value))
                {
                    SettingsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        public string ProductName
        {
            get => productName;
            set => SetField(ref productName, value);
        }

        /// <summary>
        /// Gets or sets the IP address (host of the URI) as text.
        /// </summary>
        public string IPAddress
        {
            get => ipAddress;
            set => SetField(ref ipAddress, value);
        }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        public string FirmwareVersion
        {
            get => firmwareVersion;
            set => SetField(ref firmwareVersion, value);
        }

        /// <summary>
        /// Gets or sets the firmware version as shown, with the PCB number when known.
        /// </summary>
        public string DecoratedFirmwareVersion
        {
            get => decoratedFirmwareVersion;
            set => SetField(ref decoratedFirmwareVersion, value);
        }

        /// <summary>
        /// Gets or sets the unit's time as text.
        /// </summary>
        public string Time
        {
            get => time;
            set => SetField(ref time, value);
        }

        /// <summary>
        /// Gets or sets the AV processor revision.
        /// </summary>
        public int AVProcRevision
        {
            get => avProcRevision;
            set => SetField(ref avProcRevision, value);
        }

        /// <summary>
        /// Gets or sets the class of unit.
        /// </summary>
        public DeviceType DeviceType
        {
            get => deviceType;
            set => SetField(ref deviceType, value);
        }

        /// <summary>
        /// Gets or sets the detailed type of unit (board or appliance, model).
        /// </summary>
        public DetailedDeviceType DetailedDeviceType
        {
            get => detailedDeviceType;
            set => SetField(ref detailedDeviceType, value);
        }

        /// <summary>
        /// Gets or sets how reachable the unit is. A change raises <see cref="AccessibilityChanged"/>.
        /// </summary>
        public Accessibility Accessibility
        {
            get => accessibility;
            set
            {
                Accessibility previous = accessibility;
                if (SetField(ref accessibility, value))
                {
                    AccessibilityChanged?.Invoke(this, new AccessibilityChangedEventArgs(Uuid, previous, value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the last responsiveness reported for the unit.
        /// </summary>
        public UnitResponsiveness UnitResponsiveness
        {
            get => unitResponsiveness;
            set => SetField(ref unitResponsiveness, value);
        }

        /// <summary>
        /// Gets or sets what the current user may do with the unit.
        /// </summary>
        public DevicePermissions Permissions
        {
            get => permissions;
            set => SetField(ref permissions, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current user is an administrator of the unit.
        /// </summary>
        public bool IsAdmin
        {
            get => isAdmin;
            set => SetField(ref isAdmin, value);
        }

        /// <summary>
        /// Gets or sets the process usage (NaN when unknown).
        /// </summary>
        public float ProcessUsage
        {
            get => processUsage;
            set => SetField(ref processUsage, value);
        }

        /// <summary>
        /// Gets or sets the CPU usage (NaN when unknown).
        /// </summary>
        public float CpuUsage
        {
            get => cpuUsage;
            set => SetField(ref cpuUsage, value);
        }

        /// <summary>
        /// Gets or sets the temperature farthest from the safe range (NaN when unknown).
        /// </summary>
        public double MostExtremeTemperatureInCelcius
        {
            get => mostExtremeTemperatureInCelcius;
            set => SetField(ref mostExtremeTemperatureInCelcius, value);
        }

        /// <summary>
        /// Gets the lowest safe temperature of the unit.
        /// </summary>
        public double MinSafeTemperatureInCelcius => 0.0;

        /// <summary>
        /// Gets the highest safe temperature of the unit; appliances stand more heat than boards.
        /// </summary>
        public double MaxSafeTemperatureInCelcius => DetailedDeviceType.IsAppliance() ? 85.0 : 70.0;

        #endregion

        #region Methods

        /// <summary>
        /// Copies the unit's identity and state from a snapshot. When a settings view model is
        /// given and it has unsaved changes, the friendly name being edited is kept.
        /// </summary>
        /// <param name="snapshot">Most recent snapshot of the unit; null leaves everything as is.</param>
        /// <param name="settingsViewModel">Settings view model editing the unit, or null.</param>
        public void UpdateDeviceInformation(UnitSnapshot snapshot, Extio3SettingsViewModelBase settingsViewModel = null)
        {
            if (snapshot == null)
            {
                return;
            }

            Uuid = snapshot.Uuid ?? string.Empty;
            Uri = snapshot.UnitUri;
            Urn = snapshot.Urn ?? string.Empty;
            IPAddress = snapshot.Uri?.Host ?? string.Empty;
            UnitResponsiveness = snapshot.Responsiveness;

            Context context = snapshot.Context;
            CommonInformation information = context?.CommonInformation;

            DeviceType = information?.DeviceType ?? snapshot.DeviceType;
            DetailedDeviceType = information?.DetailedDeviceType ?? snapshot.DetailedDeviceType;
            ProductName = snapshot.ProductName ?? string.Empty;

            if (information != null)
            {
                FirmwareVersion = information.FirmwareRevision ?? string.Empty;
                DecoratedFirmwareVersion = string.IsNullOrEmpty(information.PCBNumber)
                    ? FirmwareVersion
                    : $"{FirmwareVersion} ({information.PCBNumber})";
            }

            bool keepEditedName = settingsViewModel != null && settingsViewModel.IsDirty;
            if (!keepEditedName)
            {
                string name = context?.CommonSettings?.FriendlyName ?? snapshot.LastKnownFriendlyName;
                if (name != null)
                {
                    FriendlyName = name;
                }
            }

            IsAdmin = snapshot.UserPrivileges?.IsAdmin ?? false;
            Permissions = snapshot.UserPrivileges == null
                ? DevicePermissions.Unknown
                : !snapshot.UserPrivileges.IsAuthorized
                    ? DevicePermissions.NoCredentials
                    : snapshot.UserPrivileges.IsAdmin ? DevicePermissions.ReadWrite : DevicePermissions.ReadOnly;

            Accessibility = GetAccessibility(snapshot);
        }

        /// <summary>
        /// Maps a snapshot's presence and responsiveness to an <see cref="Accessibility"/>.
        /// </summary>
        /// <param name="snapshot">Snapshot of the unit.</param>
        /// <returns>Lost when the unit is absent, else the value matching its responsiveness.</returns>
        public static Accessibility GetAccessibility(UnitSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return Accessibility.Unknown;
            }

            return GetAccessibility(snapshot.IsPresent, snapshot.Responsiveness);
        }

        /// <summary>
        /// Lost when the unit is absent, else the value matching its responsiveness.
        /// </summary>
        public static Accessibility GetAccessibility(bool isPresent, UnitResponsiveness responsiveness)
        {
            if (!isPresent)
            {
                return Accessibility.Lost;
            }

            switch (responsiveness)
            {
                case UnitResponsiveness.Responding:
                    return Accessibility.Accessible;
                case UnitResponsiveness.Timeout:
                    return Accessibility.PresentSlowToRespond;
                case UnitResponsiveness.Unreachable:
                    return Accessibility.PresentUnresponsive;
                default:
                    return Accessibility.PresentInError;
            }
        }

        #endregion
    }
}
