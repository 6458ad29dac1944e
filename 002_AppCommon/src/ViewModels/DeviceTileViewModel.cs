using System;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// One unit in the device list: its shared properties, the group it is shown in, whether it is
    /// selected and its most recent snapshot.
    /// </summary>
    public class DeviceTileViewModel : ObservableObject, IGroupable
    {
        /// <summary>
        /// Group given to units seen for the first time.
        /// </summary>
        public const string NewUnitGroupName = "New units";

        #region Fields

        private string group = NewUnitGroupName;
        private bool isSelected;
        private bool isConnectedToDevice;
        private bool isMasterInMultiSelection;
        private UnitSnapshot lastSnapshot;
        private bool networkBandwidthTestInProgress;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the tile of a unit.
        /// </summary>
        /// <param name="snapshot">First snapshot of the unit.</param>
        /// <param name="group">Group to show the unit in; null or empty for <see cref="NewUnitGroupName"/>.</param>
        public DeviceTileViewModel(UnitSnapshot snapshot, string group = null)
        {
            if (!string.IsNullOrWhiteSpace(group))
            {
                this.group = group;
            }

            Update(snapshot);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the unit's shared properties.
        /// </summary>
        public CommonDeviceProperties CommonDeviceProperties { get; } = new CommonDeviceProperties();

        /// <summary>
        /// Gets the unit's uuid.
        /// </summary>
        public string Uuid => CommonDeviceProperties.Uuid;

        /// <summary>
        /// Gets the unit's friendly name.
        /// </summary>
        public string Name => CommonDeviceProperties.FriendlyName;

        /// <summary>
        /// Gets the URIs the unit is reached through.
        /// </summary>
        public UnitUri Uri => CommonDeviceProperties.Uri;

        /// <summary>
        /// Gets whether the unit answers.
        /// </summary>
        public Accessibility Accessibility => CommonDeviceProperties.Accessibility;

        /// <summary>
        /// Gets or sets a value indicating whether the unit takes part in a network bandwidth test.
        /// </summary>
        public bool NetworkBandwidthTestInProgress
        {
            get => networkBandwidthTestInProgress;
            set
            {
                if (networkBandwidthTestInProgress != value)
                {
                    networkBandwidthTestInProgress = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the group the unit is shown in.
        /// </summary>
        public string Group
        {
            get => group;
            set
            {
                string newGroup = string.IsNullOrWhiteSpace(value) ? NewUnitGroupName : value;
                if (group != newGroup)
                {
                    group = newGroup;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the unit is selected (check lists).
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the unit is connected: a transmitter to a receiver, a
        /// receiver to a source.
        /// </summary>
        public bool IsConnectedToDevice
        {
            get => isConnectedToDevice;
            private set
            {
                if (isConnectedToDevice != value)
                {
                    isConnectedToDevice = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the unit is the reference of a multi-unit selection.
        /// </summary>
        public bool IsMasterInMultiSelection
        {
            get => isMasterInMultiSelection;
            set
            {
                if (isMasterInMultiSelection != value)
                {
                    isMasterInMultiSelection = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the most recent snapshot of the unit.
        /// </summary>
        public UnitSnapshot LastSnapshot
        {
            get => lastSnapshot;
            private set
            {
                if (!ReferenceEquals(lastSnapshot, value))
                {
                    lastSnapshot = value;
                    SignalPropertyChanged();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes a newer snapshot of the unit.
        /// </summary>
        /// <param name="snapshot">Snapshot; null is ignored.</param>
        public void Update(UnitSnapshot snapshot)
        {
            if (snapshot == null)
            {
                return;
            }

            string previousName = CommonDeviceProperties.FriendlyName;
            CommonDeviceProperties.UpdateDeviceInformation(snapshot);
            if (previousName != CommonDeviceProperties.FriendlyName)
            {
                SignalPropertyChanged(nameof(Name));
            }

            Context context = snapshot.Context;
            IsConnectedToDevice =
                !string.IsNullOrEmpty(context?.TxInformation?.ConnectedReceiverUuid) ||
                !string.IsNullOrEmpty(context?.RxInformation?.ConnectedTransmitterUuid) ||
                !string.IsNullOrEmpty(context?.RxInformation?.ConnectionId);

            if (context?.CommonInformation != null)
            {
                NetworkBandwidthTestInProgress = context.CommonInformation.TemporaryOperationalMode == TemporaryOperationalMode.NetworkBandwidthTest;
            }

            LastSnapshot = snapshot;
            SignalPropertyChanged(nameof(Uuid));
            SignalPropertyChanged(nameof(Uri));
            SignalPropertyChanged(nameof(Accessibility));
        }

        /// <summary>
        /// Takes a snapshot handed out by <see cref="UnitDistributionCenter"/>.
        /// </summary>
        /// <param name="snapshot">Newer snapshot.</param>
        /// <param name="progressType">Kind of update (not used).</param>
        public void UpdateFromDistribution(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            Update(snapshot);
        }

        #endregion
    }
}
