/*
 * Builds the header shown above a device's white list. It mirrors a unit snapshot into shared
 * device properties and composes a multi-line summary of the unit's address, allowed-device count
 * and per-port video state. It also tracks the connected peer and HID pre-connection counts.
 * Activate applies an initial snapshot, then subscribes to per-UUID updates from
 * UnitDistributionCenter and, for transmitters, to white-list pre-connection changes; Deactivate
 * undoes both. Every update path funnels through UnitSnapshotUpdateHandler, which rewrites
 * InputOutputInfo from the latest snapshot.
 */
using System;
using System.Linq;
using System.Text;
using AppCommon.Util;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    public class WhiteListHeaderViewModel : ObservableObject
    {
        /// <summary>
        /// Value compared against ReservedHidDevicesCount to derive the threshold and maximum
        /// flags.
        /// </summary>
        public const int HIDMaximumPreConnectionLimit = 16;

        private readonly CommonDeviceProperties commonDeviceProperties = new CommonDeviceProperties();
        private string inputOutputInfo = string.Empty;
        private string connectedDeviceUuid;
        private bool isConnectedToDevice;
        private UnitSnapshot latestSnapshot;

        private int preConnectionCount;
        private int reservedHidDevicesCount;
        private bool hidPreConnectionThresholdReached;
        private bool hidPreConnectionMaximumReached;

        #region Constructor(s)

        public WhiteListHeaderViewModel()
        {
        }
        #endregion

        #region Properties

        public CommonDeviceProperties CommonDeviceProperties => commonDeviceProperties;
       

        public string InputOutputInfo
        {
            get { return inputOutputInfo; }
            set
            {
                if (inputOutputInfo != value)
                {
                    inputOutputInfo = value;

                    SignalPropertyChanged(nameof(InputOutputInfo));
                }
            }
        }

        public string ConnectedDeviceUuid
        {
            get { return connectedDeviceUuid; }
            set
            {
                if (value != connectedDeviceUuid)
                {
                    connectedDeviceUuid = value;

                    SignalPropertyChanged(nameof(ConnectedDeviceUuid));

                    // Derived flag: a null or empty UUID means not connected, and any other string
                    // means connected. It is notified after ConnectedDeviceUuid itself.
                    IsConnectedToDevice = !string.IsNullOrEmpty(connectedDeviceUuid);
                }
            }
        }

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

        public int PreConnectionCount
        {
            get { return preConnectionCount; }
            set
            {
                if (value != preConnectionCount)
                {
                    preConnectionCount = value;

                    SignalPropertyChanged(nameof(PreConnectionCount));
                }
            }
        }

        public int ReservedHidDevicesCount
        {
            get { return reservedHidDevicesCount; }
            set
            {
                if (value != reservedHidDevicesCount)
                {
                    reservedHidDevicesCount = value;

                    // Exactly 16 sets only the threshold flag, 17 or more sets only the maximum
                    // flag, and 15 or fewer clears both. These flags are updated before the
                    // count's own notification goes out.
                    HidPreConnectionThresholdReached = value == HIDMaximumPreConnectionLimit;
                    HidPreConnectionMaximumReached = value > HIDMaximumPreConnectionLimit;
                    
                    SignalPropertyChanged(nameof(ReservedHidDevicesCount));
                }
            }
        }

        public bool HidPreConnectionThresholdReached
        {
            get { return hidPreConnectionThresholdReached; }
            set
            {
                if (value != hidPreConnectionThresholdReached)
                {
                    hidPreConnectionThresholdReached = value;

                    SignalPropertyChanged(nameof(HidPreConnectionThresholdReached));
                }
            }
        }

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

        private bool hasUnknownDevicesInWhiteList;

        public bool HasUnknownDevicesInWhiteList
        {
            get { return hasUnknownDevicesInWhiteList; }
            set
            {
                if (value != hasUnknownDevicesInWhiteList)
                {
                    hasUnknownDevicesInWhiteList = value;

                    SignalPropertyChanged(nameof(HasUnknownDevicesInWhiteList));
                }
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// The pre-connection count is set before the snapshot is applied, and the snapshot before
        /// the HID count and registering, so latestSnapshot is set by the time its UUID is used below.
        /// </summary>
        public void Activate(UnitSnapshot snapshot, int preConnectionCount = 0, int reservedHidCount = 0)
        {
            // With a null snapshot nothing is registered, latestSnapshot stays as it was, and the
            // counts are not touched.
            if (snapshot == null)
            {
                return;
            }
            // Reset on each activation; this class never sets it to true.
            HasUnknownDevicesInWhiteList = false;
            PreConnectionCount = preConnectionCount;
            UnitSnapshotUpdateHandler(snapshot, UnitSnapshotProgressType.Added);
            ReservedHidDevicesCount = reservedHidCount;
            // The handler is registered under the UUID of the snapshot just applied, so later
            // updates for that unit arrive through UnitSnapshotUpdateHandler.
            UnitDistributionCenter.Instance.RegisterUpdate(latestSnapshot.Uuid, UnitSnapshotUpdateHandler);

            // DeviceType here comes from commonDeviceProperties, which the handler call above has
            // just filled from the snapshot.
            if (commonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Transmitter)
            {
                // The event is static, so the subscription has to be removed in Deactivate or this
                // instance keeps receiving events.
                WhiteListViewModel.ItemPreConnectionChanged += WhiteListItemPreConnectionChanged;
            }
        }

        public void Deactivate()
        {
            if (commonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Transmitter)
            {
                WhiteListViewModel.ItemPreConnectionChanged -= WhiteListItemPreConnectionChanged;
            }

            // Null-conditional because Activate may have returned before any snapshot was stored;
            // UnregisterUpdate ignores a null UUID.
            UnitDistributionCenter.Instance.UnregisterUpdate(latestSnapshot?.Uuid, UnitSnapshotUpdateHandler);
        }

        private void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot == null)
            {
                return;
            }

            // Device properties and latestSnapshot are refreshed even when the snapshot has no
            // context. In that case the summary text and connection state keep their previous
            // values.
            commonDeviceProperties.UpdateDeviceInformation(snapshot, null);
            latestSnapshot = snapshot;

            Context deviceContext = latestSnapshot.Context;

            if (deviceContext != null)
            {
                var summary = new StringBuilder();
                // The summary starts with the primary URI host, so it is never empty and each port
                // section below is preceded by a blank line.
                summary.AppendLine($"{StringProvider.LoadString("IPAddress")}: {snapshot.UnitUri.Primary.Host}");
                if (latestSnapshot.DeviceType == Extio3.Types.DeviceType.Receiver)
                {
                    // Only outputs whose AV support includes video are listed; audio-only outputs
                    // are skipped.
                    var outputsInfo = deviceContext.CommonInformation.OutputsInformation.Where(c => c.AVSupport.HasFlag(Extio3.Types.AVCombination.Video)).ToArray();
                    summary.AppendFormat($"Number of allowed devices : {snapshot.Context.CommonSettings.AllowedUnits.Count}").AppendLine();
                    foreach (OutputInformation outputInformation in outputsInfo)
                    {
                        if (summary.Length > 0)
                        {
                            summary.AppendLine();
                        }

                        if (outputInformation == null)
                        {
                            summary.AppendLine(StringProvider.LoadString("NotApplicable"));
                            continue;
                        }

                        // Port indexes are shown one-based, so PortIndex 0 appears as output 1.
                        summary.AppendFormat($"{StringProvider.LoadString("Output")} {outputInformation?.PortIndex + 1}: {(outputInformation.IsConnected ? string.Empty : "(no monitor connected)")}").AppendLine();

                        if (outputInformation?.IsConnected == true)
                        {
                            summary.AppendLine($"{StringProvider.LoadString("MonitorManufacturer")}: {outputInformation?.Video.MonitorManufacturer}");
                            summary.AppendLine($"{StringProvider.LoadString("MonitorModel")}: {outputInformation?.Video.MonitorModel}");
                            if (!string.IsNullOrEmpty(outputInformation?.Video.MonitorSerialNumber))
                            {
                                summary.AppendLine($"{StringProvider.LoadString("MonitorSerialNumber")}: {outputInformation?.Video.MonitorSerialNumber}");
                            }

                            // The frame rate is printed with two decimals, for example 60 becomes
                            // "60.00Hz". A missing recommended mode leaves the width, height and
                            // rate blank.
                            summary.AppendLine($"{$"{StringProvider.LoadString("MonitorPreferredMode")}: {outputInformation?.Video.MonitorRecommendedMode?.FrameSize.Width} x "}" +
                                               $"{$"{outputInformation?.Video.MonitorRecommendedMode?.FrameSize.Height} @ "}" +
                                               $"{$"{outputInformation?.Video.MonitorRecommendedMode?.FrameRate.AsDouble():F2}Hz"}");
                        }
                    }

                    // For a receiver the connected peer comes from the Rx connection name; a
                    // missing RxInformation clears the connection.
                    ConnectedDeviceUuid = deviceContext.RxInformation?.ConnectionName;
                }
                else if (latestSnapshot.DeviceType == Extio3.Types.DeviceType.Transmitter)
                {
                    summary.AppendFormat($"Number of allowed devices : {snapshot.Context.CommonSettings.AllowedUnits.Count}");
                    // Uses the PreConnectionCount held at this moment; Activate and pre-connection
                    // change events set the count before this handler runs.
                    summary.AppendLine($"{Environment.NewLine}{StringProvider.LoadString("PreConnectionCount")}: {PreConnectionCount}");
                    InputInformation[] inputsInfo = deviceContext.CommonInformation?.InputsInformation;
                    if (inputsInfo != null)
                    {
                        foreach (InputInformation inputInfo in inputsInfo)
                        {
                            if (summary.Length > 0)
                            {
                                summary.AppendLine();
                            }

                            if (inputInfo == null)
                            {
                                summary.AppendLine(StringProvider.LoadString("NotApplicable"));
                                continue;
                            }

                            // Inputs without video support add only the blank separator line and
                            // no text.
                            if (inputInfo.AVSupport.HasFlag(Extio3.Types.AVCombination.Video))
                            {
                                // A missing video block counts as no signal.
                                bool isVideoSinalPresent = inputInfo.Video?.IsVideoSignalPresent ?? false;

                                summary.AppendFormat($"{StringProvider.LoadString("Input")} {inputInfo?.PortIndex + 1}: {(isVideoSinalPresent ? string.Empty : "(no signal)")}").AppendLine();
                                if (isVideoSinalPresent)
                                {
                                    summary.AppendFormat($"{inputInfo?.Video.VideoParameters.Mode.FrameSize.Width} x {inputInfo?.Video.VideoParameters.Mode.FrameSize.Height} @ {inputInfo?.Video.VideoParameters.Mode.FrameRate.AsDouble():F2}Hz").AppendLine();
                                }
                            }
                        }
                    }

                    // For a transmitter the connected peer is the receiver UUID reported in
                    // TxInformation.
                    ConnectedDeviceUuid = deviceContext.TxInformation?.ConnectedReceiverUuid;
                }
                else
                {
                    // Unit types other than receiver and transmitter leave InputOutputInfo
                    // unchanged.
                    return;
                }

                // TrimEnd drops the trailing newlines left by the last AppendLine.
                InputOutputInfo = summary.ToString().TrimEnd();
            }
        }

        /// <summary>
        /// Reacts only to events for this header's own unit. The counts are updated first so the
        /// rebuilt summary shows the new pre-connection count.
        /// </summary>
        private void WhiteListItemPreConnectionChanged(object sender, WhiteListPreConnectionChangedEventArgs e)
        {
            if (commonDeviceProperties.Uuid == e.Uuid)
            {
                PreConnectionCount = e.PreConnectionCount;
                ReservedHidDevicesCount = e.ReservedHidCount;
                // Re-runs the handler on the stored snapshot to rebuild the text; if no snapshot
                // was ever stored, the handler returns at once.
                UnitSnapshotUpdateHandler(latestSnapshot, UnitSnapshotProgressType.Added);
            }
        }

        #endregion
    }
}
