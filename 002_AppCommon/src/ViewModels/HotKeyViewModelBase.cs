using System;
using System.Linq;
using AppCommon.Util;
using Extio3.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Hotkey row for one connection source of a receiver (a transmitter or an aggregation): the
    /// key combination that connects the receiver to the source, compared with the one the
    /// receiver holds.
    /// </summary>
    public abstract class HotKeyViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Kind of connection source.
        /// </summary>
        public enum HotkeySourceType
        {
            Unknown,
            TxAppliance,
            TxBoard,
            Aggregation
        }

        /// <summary>
        /// Combination of properties that makes the hotkey invalid.
        /// </summary>
        [Flags]
        public enum InvalidProperty
        {
            None = 0,
            KeyCombinationNotValid = 1 << 0,
            KeyCombinationDuplicated = 1 << 1
        }

        private KeyCombination keyCombinationFromSnapshot = KeyCombination.None;
        private KeyCombination keyboardShortcut = KeyCombination.None;
        private string connectionId = string.Empty;
        private string name = string.Empty;
        private HotkeySourceType sourceType = HotkeySourceType.Unknown;
        private bool isConnectedToDevice;
        private Accessibility accessibility = Accessibility.Unknown;
        private bool isDirty;
        private InvalidProperty invalidProperties;
        private bool hasInvalidSettings;
        private bool isWindowsReserved;

        /// <summary>
        /// True once the row has been filled from the snapshots.
        /// </summary>
        protected bool SynchronizationDone { get; set; }

        /// <summary>
        /// Id the receiver connects to: the uuid of the transmitter or the id of the aggregation;
        /// also the key of the hotkey in the receiver's table.
        /// </summary>
        public string ConnectionId
        {
            get { return connectionId; }
            set
            {
                if (value != connectionId)
                {
                    connectionId = value;
                    SignalPropertyChanged(nameof(ConnectionId));
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    SignalPropertyChanged(nameof(Name));
                }
            }
        }

        public HotkeySourceType SourceType
        {
            get { return sourceType; }
            set
            {
                if (value != sourceType)
                {
                    sourceType = value;
                    SignalPropertyChanged(nameof(SourceType));
                }
            }
        }

        /// <summary>
        /// Key combination that connects the receiver to the source.
        /// </summary>
        public KeyCombination KeyboardShortcut
        {
            get { return keyboardShortcut; }
            set
            {
                if (value != keyboardShortcut)
                {
                    keyboardShortcut = value;
                    UpdateHasInvalidSettings();
                    UpdateDirtiness();
                    UpdateIsWindowsReserved();
                    SignalPropertyChanged(nameof(KeyboardShortcut));
                }
            }
        }

        /// <summary>
        /// Whether the receiver is connected to the source.
        /// </summary>
        public bool IsConnectedToDevice
        {
            get { return isConnectedToDevice; }
            set
            {
                if (value != isConnectedToDevice)
                {
                    isConnectedToDevice = value;
                    SignalPropertyChanged(nameof(IsConnectedToDevice));
                }
            }
        }

        public Accessibility Accessibility
        {
            get { return accessibility; }
            set
            {
                if (value != accessibility)
                {
                    accessibility = value;
                    SignalPropertyChanged(nameof(Accessibility));
                }
            }
        }

        /// <summary>
        /// True when the user changed the hotkey.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                if (value != isDirty)
                {
                    isDirty = value;
                    SignalPropertyChanged(nameof(IsDirty));
                }
            }
        }

        public InvalidProperty InvalidProperties
        {
            get { return invalidProperties; }
            set
            {
                if (value != invalidProperties)
                {
                    invalidProperties = value;
                    SignalPropertyChanged(nameof(InvalidProperties));
                }
            }
        }

        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            set
            {
                if (value != hasInvalidSettings)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        /// <summary>
        /// True when the hotkey is reserved by Windows.
        /// </summary>
        public bool IsWindowsReserved
        {
            get { return isWindowsReserved; }
            set
            {
                if (value != isWindowsReserved)
                {
                    isWindowsReserved = value;
                    SignalPropertyChanged(nameof(IsWindowsReserved));
                }
            }
        }

        /// <summary>
        /// Stores the hotkey the receiver holds (null is stored as None).
        /// </summary>
        public void UpdateLastKeyCombination(KeyCombination keyCombination)
        {
            keyCombinationFromSnapshot = keyCombination ?? KeyCombination.None;
            UpdateDirtiness();
        }

        public void UpdateDirtiness()
        {
            if (IsInternalUpdateInProgress)
            {
                return;
            }

            IsDirty = AreSettingsDirty(keyCombinationFromSnapshot);
        }

        /// <summary>
        /// True when the hotkey differs from the given one (null counts as None).
        /// </summary>
        public bool AreSettingsDirty(KeyCombination keyCombination)
        {
            return KeyboardShortcut != (keyCombination ?? KeyCombination.None);
        }

        /// <summary>
        /// Checks the key combination; duplicates are flagged by the hotkeys page.
        /// </summary>
        public void UpdateHasInvalidSettings()
        {
            var invalid = InvalidProperty.None;
            if (!HotKeysHelper.IsValidKeyCombination(KeyboardShortcut))
            {
                invalid |= InvalidProperty.KeyCombinationNotValid;
            }

            InvalidProperties = invalid;
            HasInvalidSettings = InvalidProperties != InvalidProperty.None;
        }

        public void UpdateIsWindowsReserved()
        {
            IsWindowsReserved = KeyCombination.WindowsReserved.Contains(KeyboardShortcut);
        }

        /// <summary>
        /// Clears the row.
        /// </summary>
        public virtual void Reset()
        {
            using (InitiateInternalUpdate())
            {
                keyCombinationFromSnapshot = KeyCombination.None;
                KeyboardShortcut = KeyCombination.None;
                IsConnectedToDevice = false;
                Accessibility = Accessibility.Unknown;
                ConnectionId = string.Empty;
                Name = string.Empty;
            }

            IsDirty = false;
            InvalidProperties = InvalidProperty.None;
            HasInvalidSettings = false;
            IsWindowsReserved = false;
        }
    }
}
