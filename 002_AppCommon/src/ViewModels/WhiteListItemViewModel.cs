using System.ComponentModel;
using System.Linq;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// One cell of the white-list grid: the access between one receiver and one transmitter, the
    /// pre-pairing (kept ready for a fast connection), fast switch and the receiver's monitors
    /// the transmitter may use. The reference values come from the snapshots of both units.
    /// </summary>
    public class WhiteListItemViewModel : ObservableObject
    {
        /// <summary>
        /// Access between the two units.
        /// </summary>
        public enum AccessType
        {
            /// <summary>Not known yet.</summary>
            None,
            /// <summary>Only one of the two units names the other in its white list.</summary>
            Inherit,
            /// <summary>Neither unit names the other.</summary>
            Forbidden,
            /// <summary>Both units name each other.</summary>
            Allowed,
        }

        private string rxUuid;

        private string txUuid;

        private UnitSnapshot rxSnapshot;

        private UnitSnapshot txSnapshot;

        private bool isActive;

        private bool initialIsPrePaired;

        private bool initialUseFastSwitch;

        public WhiteListItemViewModel()
        {
            MonitorManagementViewModel.PropertyChanged += MonitorManagementViewModelPropertyChanged;
        }

        #region Properties

        /// <summary>
        /// Monitors of the receiver on which the transmitter may show video.
        /// </summary>
        public MonitorManagementViewModel MonitorManagementViewModel { get; } = new MonitorManagementViewModel();

        AccessType initialAccess = AccessType.None;

        /// <summary>
        /// Access as the units hold it.
        /// </summary>
        public AccessType InitialAccess
        {
            get { return initialAccess; }
            private set
            {
                if (value != initialAccess)
                {
                    initialAccess = value;
                    SignalPropertyChanged(nameof(InitialAccess));
                }
            }
        }

        AccessType access = AccessType.None;

        public AccessType Access
        {
            get { return access; }
            set
            {
                if (value != access)
                {
                    access = value;
                    SignalPropertyChanged(nameof(Access));
                    UpdateState();
                }
            }
        }

        bool isPrePaired;

        public bool IsPrePaired
        {
            get { return isPrePaired; }
            set
            {
                if (value != isPrePaired)
                {
                    isPrePaired = value;
                    SignalPropertyChanged(nameof(IsPrePaired));
                    UpdateState();
                }
            }
        }

        bool useFastSwitch;

        public bool UseFastSwitch
        {
            get { return useFastSwitch; }
            set
            {
                if (value != useFastSwitch)
                {
                    useFastSwitch = value;
                    SignalPropertyChanged(nameof(UseFastSwitch));
                    UpdateState();
                }
            }
        }

        int reservedHidCount;

        /// <summary>
        /// HID slots a pre-pairing reserves on the transmitter: one per HID device of the
        /// receiver.
        /// </summary>
        public int ReservedHidCount
        {
            get { return reservedHidCount; }
            private set
            {
                if (value != reservedHidCount)
                {
                    reservedHidCount = value;
                    SignalPropertyChanged(nameof(ReservedHidCount));
                }
            }
        }

        bool hidPreConnectionMaximumReached;

        /// <summary>
        /// Set by the white list when the transmitter's pre-pairings reserve too many HID slots.
        /// </summary>
        public bool HidPreConnectionMaximumReached
        {
            get { return hidPreConnectionMaximumReached; }
            set
            {
                if (value != hidPreConnectionMaximumReached)
                {
                    hidPreConnectionMaximumReached = value;
                    SignalPropertyChanged(nameof(HidPreConnectionMaximumReached));
                }
            }
        }

        Accessibility accessibility = Accessibility.Unknown;

        /// <summary>
        /// Accessible only when both units are.
        /// </summary>
        public Accessibility Accessibility
        {
            get { return accessibility; }
            private set
            {
                if (value != accessibility)
                {
                    accessibility = value;
                    SignalPropertyChanged(nameof(Accessibility));
                }
            }
        }

        bool isDirty;

        public bool IsDirty
        {
            get { return isDirty; }
            private set
            {
                if (value != isDirty)
                {
                    isDirty = value;
                    SignalPropertyChanged(nameof(IsDirty));
                }
            }
        }

        bool hasInvalidSettings;

        /// <summary>
        /// An allowed cell must leave at least one monitor to the transmitter.
        /// </summary>
        public bool HasInvalidSettings
        {
            get { return hasInvalidSettings; }
            private set
            {
                if (value != hasInvalidSettings)
                {
                    hasInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the cell from both snapshots and follows the updates of both units.
        /// </summary>
        public void Activate(UnitSnapshot rxSnapshot, UnitSnapshot txSnapshot)
        {
            this.rxUuid = rxSnapshot?.Uuid;
            this.txUuid = txSnapshot?.Uuid;
            this.rxSnapshot = rxSnapshot;
            this.txSnapshot = txSnapshot;

            Synchronize(keepCurrent: false);

            if (!isActive && rxUuid != null && txUuid != null)
            {
                UnitDistributionCenter.Instance.RegisterUpdate(rxUuid, RxSnapshotUpdateHandler);
                UnitDistributionCenter.Instance.RegisterUpdate(txUuid, TxSnapshotUpdateHandler);
                isActive = true;
            }
        }

        public void Deactivate()
        {
            if (isActive)
            {
                UnitDistributionCenter.Instance.UnregisterUpdate(rxUuid, RxSnapshotUpdateHandler);
                UnitDistributionCenter.Instance.UnregisterUpdate(txUuid, TxSnapshotUpdateHandler);
                isActive = false;
            }
        }

        /// <summary>
        /// Takes the units' current settings as the reference and as the cell's values, so the
        /// cell is no longer dirty.
        /// </summary>
        public void UpdateReferenceSnapshots()
        {
            rxSnapshot = UnitDistributionCenter.Instance.GetUnit(rxUuid) ?? rxSnapshot;
            txSnapshot = UnitDistributionCenter.Instance.GetUnit(txUuid) ?? txSnapshot;
            Synchronize(keepCurrent: false);
        }

        /// <summary>
        /// Reads the reference values from the snapshots; the current values follow them unless
        /// the user changed the cell (keepCurrent and dirty).
        /// </summary>
        private void Synchronize(bool keepCurrent)
        {
            var rxContext = rxSnapshot?.Context;
            var txContext = txSnapshot?.Context;

            bool rxAllowsTx = rxContext?.CommonSettings?.AllowedUnits?.Contains(txUuid) ?? false;
            bool txAllowsRx = txContext?.CommonSettings?.AllowedUnits?.Contains(rxUuid) ?? false;
            if (rxContext == null || txContext == null)
            {
                InitialAccess = AccessType.None;
            }
            else if (rxAllowsTx && txAllowsRx)
            {
                InitialAccess = AccessType.Allowed;
            }
            else if (rxAllowsTx || txAllowsRx)
            {
                InitialAccess = AccessType.Inherit;
            }
            else
            {
                InitialAccess = AccessType.Forbidden;
            }

            initialIsPrePaired = rxContext?.RxSettings?.FastSwitchUnits?.Contains(txUuid) ?? false;

            ConnectionSettings connectionSettings = null;
            rxContext?.RxSettings?.ConnectionSettingsByTransmitters?.TryGetValue(txUuid ?? string.Empty, out connectionSettings);
            initialUseFastSwitch = connectionSettings?.ConnectionMethod == ConnectionMethod.FastSwitch;

            ReservedHidCount = rxContext?.RxInformation?.USBDevices?.Count(d => d.Class.HasFlag(USBDeviceClass.USB_HID)) ?? 0;

            var rxAccessibility = CommonDeviceProperties.GetAccessibility(rxSnapshot);
            var txAccessibility = CommonDeviceProperties.GetAccessibility(txSnapshot);
            Accessibility = rxAccessibility != Accessibility.Accessible ? rxAccessibility : txAccessibility;

            bool keep = keepCurrent && IsDirty;
            MonitorManagementViewModel.Synchronize(rxSnapshot, txUuid, keep);
            if (!keep)
            {
                access = InitialAccess;
                isPrePaired = initialIsPrePaired;
                useFastSwitch = initialUseFastSwitch;
                SignalPropertyChanged(nameof(Access));
                SignalPropertyChanged(nameof(IsPrePaired));
                SignalPropertyChanged(nameof(UseFastSwitch));
            }

            UpdateState();
        }

        private void UpdateState()
        {
            IsDirty = Access != InitialAccess
                || IsPrePaired != initialIsPrePaired
                || UseFastSwitch != initialUseFastSwitch
                || MonitorManagementViewModel.IsDirty;
            HasInvalidSettings = Access == AccessType.Allowed && !MonitorManagementViewModel.IsValid;
        }

        private void MonitorManagementViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateState();
        }

        private void RxSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot == null || !isActive)
            {
                return;
            }

            rxSnapshot = snapshot;
            Synchronize(keepCurrent: true);
        }

        private void TxSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot == null || !isActive)
            {
                return;
            }

            txSnapshot = snapshot;
            Synchronize(keepCurrent: true);
        }

        #endregion
    }
}
