using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCommon.Util;
using Extio3.Types;
using Extio3.WebServiceModel;
using KVMClient;
using NLog;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of the network bandwidth test between a transmitter (server side) and a
    /// receiver (client side).
    /// </summary>
    public class NetworkBandwidthTestViewModel : ObservableObject
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Highest bandwidth the receiver is asked to test, in Mbps.
        /// </summary>
        private const int MaximumBandwidth = (int)MaxNetworkBandwidth.Bandwidth_400Mbps;

        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan TestTimeout = TimeSpan.FromMinutes(2);

        #region Fields

        private readonly IEnumerable<DeviceTileViewModel> devices;
        private DeviceTileViewModel selectedTx;
        private DeviceTileViewModel selectedRx;
        private bool isTestInProgress;
        private NetworkBandwidthTestResultResponse lastResult;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the view model; the units of the test are chosen among <paramref name="devices"/>.
        /// </summary>
        public NetworkBandwidthTestViewModel(IEnumerable<DeviceTileViewModel> devices)
        {
            this.devices = devices ?? Enumerable.Empty<DeviceTileViewModel>();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when a test ends, successfully or not.
        /// </summary>
        public event EventHandler<NetworkBandwidthTestEventArgs> NetworkBandwidthTestCompleted;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the transmitters listed now.
        /// </summary>
        public List<DeviceTileViewModel> Transmitters => devices.Where(d => d.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Transmitter).ToList();

        /// <summary>
        /// Gets the receivers listed now.
        /// </summary>
        public List<DeviceTileViewModel> Receivers => devices.Where(d => d.CommonDeviceProperties.DeviceType == Extio3.Types.DeviceType.Receiver).ToList();

        /// <summary>
        /// Gets or sets the transmitter of the test.
        /// </summary>
        public DeviceTileViewModel SelectedTx
        {
            get => selectedTx;
            set
            {
                if (!ReferenceEquals(selectedTx, value))
                {
                    selectedTx = value;
                    SignalPropertyChanged();
                    SignalPropertyChanged(nameof(CanStartTest));
                }
            }
        }

        /// <summary>
        /// Gets or sets the receiver of the test.
        /// </summary>
        public DeviceTileViewModel SelectedRx
        {
            get => selectedRx;
            set
            {
                if (!ReferenceEquals(selectedRx, value))
                {
                    selectedRx = value;
                    SignalPropertyChanged();
                    SignalPropertyChanged(nameof(CanStartTest));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a transmitter and a receiver are chosen and no test runs.
        /// </summary>
        public bool CanStartTest => SelectedTx != null && SelectedRx != null && !IsTestInProgress;

        /// <summary>
        /// Gets a value indicating whether a test is running.
        /// </summary>
        public bool IsTestInProgress
        {
            get => isTestInProgress;
            private set
            {
                if (isTestInProgress != value)
                {
                    isTestInProgress = value;
                    SignalPropertyChanged();
                    SignalPropertyChanged(nameof(CanStartTest));
                }
            }
        }

        /// <summary>
        /// Gets the result of the last test, or null.
        /// </summary>
        public NetworkBandwidthTestResultResponse LastResult
        {
            get => lastResult;
            private set
            {
                lastResult = value;
                SignalPropertyChanged();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts the test between the selected units; the selection is cleared once the test is
        /// started. <see cref="NetworkBandwidthTestCompleted"/> is raised when it ends.
        /// </summary>
        public void StartTest()
        {
            if (!CanStartTest)
            {
                return;
            }

            DeviceTileViewModel tx = SelectedTx;
            DeviceTileViewModel rx = SelectedRx;
            ClearSelected();
            IsTestInProgress = true;
            tx.NetworkBandwidthTestInProgress = true;
            rx.NetworkBandwidthTestInProgress = true;

            var args = new NetworkBandwidthTestEventArgs(rx.CommonDeviceProperties.Uuid,
                                                         rx.CommonDeviceProperties.FriendlyName,
                                                         tx.CommonDeviceProperties.Uuid,
                                                         tx.CommonDeviceProperties.FriendlyName);
            SynchronizationContext context = SynchronizationContext.Current;

            Task.Run(async () =>
            {
                NetworkBandwidthTestResultResponse result = null;
                try
                {
                    result = await RunTestAsync(tx, rx).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Network bandwidth test failed.");
                }

                void Complete()
                {
                    LastResult = result;
                    IsTestInProgress = false;
                    tx.NetworkBandwidthTestInProgress = false;
                    rx.NetworkBandwidthTestInProgress = false;
                    NetworkBandwidthTestCompleted?.Invoke(this, args);
                }

                if (context != null)
                {
                    context.Post(_ => Complete(), null);
                }
                else
                {
                    Complete();
                }
            });
        }

        /// <summary>
        /// Forgets the selected units.
        /// </summary>
        public void ClearSelected()
        {
            SelectedTx = null;
            SelectedRx = null;
        }

        private static async Task<NetworkBandwidthTestResultResponse> RunTestAsync(DeviceTileViewModel tx, DeviceTileViewModel rx)
        {
            SV2Controller controller = UnitAccess.Instance.SV2Controller;
            CommonDeviceProperties txProperties = tx.CommonDeviceProperties;
            CommonDeviceProperties rxProperties = rx.CommonDeviceProperties;

            using (var cancelSource = new CancellationTokenSource(TestTimeout))
            {
                CancellationToken token = cancelSource.Token;

                // The unit reports only its latest completed test: a new one has a new time stamp.
                NetworkBandwidthTestResultResponse previous = await controller.GetNetworkBandwidthTestResultAsync(rxProperties.Uuid, rxProperties.Uri, token).ConfigureAwait(false);
                DateTime previousTimeStamp = previous?.TimeStamp ?? default(DateTime);

                // The transmitter serves, the receiver measures against it.
                Result result = await controller.StartNetworkBandwidthTestAsync(txProperties.Uuid, txProperties.Uri, true, null, 0, token).ConfigureAwait(false);
                if (!result.IsSuccess)
                {
                    return null;
                }

                try
                {
                    result = await controller.StartNetworkBandwidthTestAsync(rxProperties.Uuid, rxProperties.Uri, false,
                        txProperties.IPAddress, MaximumBandwidth, token).ConfigureAwait(false);
                    if (!result.IsSuccess)
                    {
                        return null;
                    }

                    while (true)
                    {
                        NetworkBandwidthTestResultResponse response = await controller.GetNetworkBandwidthTestResultAsync(rxProperties.Uuid, rxProperties.Uri, token).ConfigureAwait(false);
                        if (response?.Result?.IsSuccess == true && response.TimeStamp != previousTimeStamp)
                        {
                            return response;
                        }

                        await Task.Delay(PollInterval, token).ConfigureAwait(false);
                    }
                }
                finally
                {
                    await controller.StopNetworkBandwidthTestAsync(rxProperties.Uuid, rxProperties.Uri, CancellationToken.None).ConfigureAwait(false);
                    await controller.StopNetworkBandwidthTestAsync(txProperties.Uuid, txProperties.Uri, CancellationToken.None).ConfigureAwait(false);
                }
            }
        }

        #endregion
    }
}
