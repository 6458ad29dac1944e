/*
 * Shows one transmitter unit. StartMonitoring builds the output, input and statistics view models
 * from the first snapshot and applies that snapshot at once. It then registers
 * UnitSnapshotUpdateHandler with the distribution center under the unit's Uuid. Each later
 * snapshot updates device properties, Ethernet data, the existing port view models, statistics,
 * load values, the most extreme temperature and the connected receiver name; ports are matched by
 * index and none are added after start. StopMonitoring unregisters and empties everything, so
 * calls to Start and Stop must alternate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Extio3.Types;
using KVMClient;
using DeviceType = Extio3.Types.DeviceType;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model for one transmitter unit, the counterpart of <see cref="RxDetailsViewModel"/>.
    /// StartMonitoring fills the port lists from the first snapshot, then every snapshot from the
    /// distribution center refreshes the values in place until StopMonitoring.
    /// </summary>
    public class TxDetailsViewModel : ObservableObject
    {
        /// <summary>
        /// The Ethernet, port-list and device-property objects are created once and reused for
        /// every unit; StopMonitoring empties them in place, so bindings to them stay valid.
        /// </summary>
        private readonly EthernetInfoViewModel ethernetInterface = new EthernetInfoViewModel();
        private readonly ObservableCollection<OutputInformationViewModel> outputsInformation =
            new ObservableCollection<OutputInformationViewModel>();
        private readonly ObservableCollection<InputInformationViewModel> inputsInformation =
            new ObservableCollection<InputInformationViewModel>();
        private readonly CommonDeviceProperties commonDeviceProperties = new CommonDeviceProperties();

        /// <summary>
        /// Replaced on each StartMonitoring through the private setter, which notifies the view.
        /// </summary>
        private TxStatisticsViewModel transmitterStatistics;
        private bool showAdvancedStatistics;
        private string connectedReceiverName = string.Empty;

        public CommonDeviceProperties CommonDeviceProperties
        {
            get { return commonDeviceProperties; }
        }

        public EthernetInfoViewModel EthernetInterface
        {
            get { return ethernetInterface; }
        }

        public ObservableCollection<OutputInformationViewModel> OutputsInformation
        {
            get { return outputsInformation; }
        }

        public ObservableCollection<InputInformationViewModel> InputsInformation
        {
            get { return inputsInformation; }
        }

        public TxStatisticsViewModel TransmitterStatistics
        {
            get { return transmitterStatistics; }

            private set
            {
                if (value != transmitterStatistics)
                {
                    transmitterStatistics = value;
                    SignalPropertyChanged("TransmitterStatistics");
                }
            }
        }

        /// <summary>
        /// True when statistics exist for at least one input or output.
        /// </summary>
        public bool AreStreamingStatisticsAvailable
        {
            get
            {
                // Computed with no backing field, so the handler and StopMonitoring raise its
                // change explicitly.
                return transmitterStatistics != null
                       && (transmitterStatistics.InputsStatistics.Count > 0
                           || transmitterStatistics.OutputsStatistics.Count > 0);
            }
        }

        /// <summary>
        /// Toggled by Ctrl+Shift+click on the telemetry label of the view.
        /// </summary>
        public bool ShowAdvancedStatistics
        {
            get { return showAdvancedStatistics; }

            set
            {
                if (value != showAdvancedStatistics)
                {
                    showAdvancedStatistics = value;
                    SignalPropertyChanged("ShowAdvancedStatistics");
                }
            }
        }

        /// <summary>
        /// Friendly name (or uuid) of the receiver connected to the transmitter, or empty.
        /// </summary>
        public string ConnectedReceiverName
        {
            get { return connectedReceiverName; }

            private set
            {
                if (value != connectedReceiverName)
                {
                    connectedReceiverName = value;
                    SignalPropertyChanged("ConnectedReceiverName");
                }
            }
        }

        /// <summary>
        /// Starts to monitor a Tx unit.
        /// </summary>
        /// <param name="initialSnapshot">The first known snapshot of the unit.</param>
        public void StartMonitoring(UnitSnapshot initialSnapshot)
        {
            // A null snapshot leaves the view model empty and unregistered, so nothing updates
            // until StartMonitoring is called again with a snapshot.
            if (initialSnapshot == null) return;

            // Uuid is set before registration below, which uses it as the key.
            CommonDeviceProperties.Uuid = initialSnapshot.Uuid;
            CommonDeviceProperties.Uri = initialSnapshot.UnitUri;

            var commonInfo = initialSnapshot.Context?.CommonInformation;

            // The lists are only appended to here and emptied only by StopMonitoring, so each
            // StartMonitoring needs a preceding StopMonitoring or a fresh instance.
            if (commonInfo?.OutputsInformation != null)
            {
                foreach (var outputInformation in commonInfo.OutputsInformation)
                {
                    OutputsInformation.Add(new OutputInformationViewModel(outputInformation, string.Empty));
                }
            }

            var inputNames = new Dictionary<int, string>();
            if (commonInfo?.InputsInformation != null)
            {
                // numVideoInputs counts every input whose AVSupport includes Video, combined
                // audio-video ones too, while audioInputs counts audio-only inputs; one video, one
                // audio-video and one audio input give 2 and 1.
                var numVideoInputs = commonInfo.InputsInformation.Count(c => c.AVSupport.HasFlag(AVCombination.Video));
                var audioInputs = commonInfo.InputsInformation.Count(c => c.AVSupport == AVCombination.Audio);

                foreach (var inputInformation in commonInfo.InputsInformation)
                {
                    InputsInformation.Add(new InputInformationViewModel(inputInformation, numVideoInputs, audioInputs, string.Empty));
                    // Names are keyed by the zero-based PortIndex but numbered from one, so port
                    // index 0 is formatted with 1.
                    inputNames[inputInformation.PortIndex] = string.Format(StringProvider.LoadString("InputStatisticsViewModel_InputFormat"),
                        inputInformation.PortIndex + 1);
                }
            }

            var outputNames = new Dictionary<int, string>();
            if (commonInfo?.OutputsInformation != null)
            {
                foreach (var outputInformation in commonInfo.OutputsInformation)
                {
                    outputNames[outputInformation.PortIndex] = string.Format(StringProvider.LoadString("OutputStatisticsViewModel_OutputFormat"),
                        outputInformation.PortIndex + 1);
                }
            }

            // Both name maps are handed over once; later snapshots update this same statistics
            // view model.
            TransmitterStatistics = new TxStatisticsViewModel(inputNames, outputNames);

            // The initial snapshot is applied directly before registering, so the view is
            // populated without waiting for the next update.
            UnitSnapshotUpdateHandler(initialSnapshot, UnitSnapshotProgressType.InitialSnapshot);

            UnitDistributionCenter.Instance.RegisterUpdate(commonDeviceProperties.Uuid, UnitSnapshotUpdateHandler);
        }

        /// <summary>
        /// Stops monitoring the Tx unit. This function MUST be called prior to switching to another unit.
        /// </summary>
        public void StopMonitoring()
        {
            // Unregistering comes first because it is keyed by Uuid, which is cleared a few lines
            // below.
            UnitDistributionCenter.Instance.UnregisterUpdate(commonDeviceProperties.Uuid, UnitSnapshotUpdateHandler);

            CommonDeviceProperties.FriendlyName = string.Empty;
            CommonDeviceProperties.IPAddress = string.Empty;
            CommonDeviceProperties.DeviceType = DeviceType.Unknown;
            CommonDeviceProperties.Uuid = string.Empty;
            CommonDeviceProperties.ProductName = string.Empty;
            CommonDeviceProperties.FirmwareVersion = string.Empty;
            CommonDeviceProperties.DecoratedFirmwareVersion = string.Empty;
            // NaN marks load and temperature as unknown, the same values the handler sets for a
            // snapshot without statistics.
            CommonDeviceProperties.ProcessUsage = Single.NaN;
            CommonDeviceProperties.CpuUsage = Single.NaN;
            CommonDeviceProperties.MostExtremeTemperatureInCelcius = Double.NaN;

            ConnectedReceiverName = string.Empty;
            ethernetInterface.CleanUp();
            outputsInformation.Clear();
            inputsInformation.Clear();
            // The statistics view model is cleaned up but kept; the next StartMonitoring replaces
            // it.
            transmitterStatistics?.CleanUp();

            SignalPropertyChanged("AreStreamingStatisticsAvailable");
        }

        private void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot == null) return;

            // Device information is refreshed even for a snapshot without common information,
            // which returns right after.
            commonDeviceProperties.UpdateDeviceInformation(snapshot, null);

            var context = snapshot.Context;
            var commonInfo = context?.CommonInformation;
            if (commonInfo == null) return;

            // Only the first Ethernet interface marked InUse is passed, or null when none is.
            ethernetInterface.Update(context.CommonSettings?.EthernetInterface,
                commonInfo.EthernetInterfaces?.FirstOrDefault(ei => ei.InUse));

            if (commonInfo.OutputsInformation != null)
            {
                foreach (var output in commonInfo.OutputsInformation)
                {
                    // A view model's PortIndex is compared with the snapshot's PortIndex plus one;
                    // a port without a matching view model, such as one that appeared after
                    // StartMonitoring, is skipped.
                    OutputsInformation.FirstOrDefault(vm => vm.PortIndex == output.PortIndex + 1)?.Update(output);
                }
            }

            // The entry with the highest Mark counts as latest; null entries sort as
            // long.MinValue, so latestStatistics is null only when the array is missing, empty or
            // all null.
            var latestStatistics = context.Statistics?.OrderByDescending(s => s?.Mark ?? long.MinValue).FirstOrDefault();

            if (commonInfo.InputsInformation != null)
            {
                var numVideoInputs = commonInfo.InputsInformation.Count(c => c.AVSupport.HasFlag(AVCombination.Video));
                var audioInputs = commonInfo.InputsInformation.Count(c => c.AVSupport == AVCombination.Audio);

                foreach (var input in commonInfo.InputsInformation)
                {
                    var info = InputsInformation.FirstOrDefault(vm => vm.PortIndex == input.PortIndex + 1);
                    if (info != null)
                    {
                        info.Update(input, numVideoInputs, audioInputs);
                        // A missing key yields a default pair whose Value is null, so HasStatistic
                        // is true only when the latest entry holds a non-null statistic for this
                        // zero-based PortIndex.
                        info.HasStatistic = latestStatistics?.TxStatistics?.InputsStatisticsByPortIndex?
                            .FirstOrDefault(x => x.Key == input.PortIndex).Value != null;
                    }
                }
            }

            if (latestStatistics != null)
            {
                TransmitterStatistics?.Update(commonInfo.OutputsInformation, commonInfo.InputsInformation,
                    latestStatistics.TxStatistics, latestStatistics.Mark);

                // Load values are summed over entries that carry common statistics and divided by
                // the total entry count: two entries with CPU 20 and 40 give 30.
                var processUsage = 0.0f;
                var cpuUsage = 0.0f;
                foreach (var statistics in context.Statistics.Where(s => s?.CommonStatistics != null))
                {
                    processUsage += statistics.CommonStatistics.ProcessUsage;
                    cpuUsage += statistics.CommonStatistics.CpuUsage;
                }
                CommonDeviceProperties.ProcessUsage = processUsage / context.Statistics.Length;
                CommonDeviceProperties.CpuUsage = cpuUsage / context.Statistics.Length;

                // As the receiver does: each thermometer is averaged over the entries, and the
                // average farther past its safe threshold is reported; NaN without thermometers.
                var temps = new Dictionary<string, List<double>>();
                // Readings are grouped by thermometer name across all entries, so each sensor's
                // list holds one value per entry that reported it.
                foreach (var thermometer in context.Statistics.Where(s => s?.CommonStatistics?.Thermometers != null).SelectMany(s => s.CommonStatistics.Thermometers))
                {
                    if (!temps.ContainsKey(thermometer.Name))
                        temps.Add(thermometer.Name, new List<double>());

                    temps[thermometer.Name].Add(thermometer.Temperature);
                }

                var tempInCelcius = Double.NaN;
                if (temps.Any())
                {
                    var avgTemps = temps.Values.Select(t => t.Average()).ToList();
                    var minTempInCelcius = avgTemps.Min();
                    var maxTempInCelcius = avgTemps.Max();
                    var minTempDistance = CommonDeviceProperties.MinSafeTemperatureInCelcius - minTempInCelcius;
                    // Compares how far the hottest average is above the maximum safe temperature
                    // with how far the coldest is below the minimum: with limits 0 and 70,
                    // averages 5 and 80 give 10 against -5, so 80 is reported; averages 5 and 50
                    // give -20 against -5, so 5 is reported.
                    tempInCelcius = maxTempInCelcius - CommonDeviceProperties.MaxSafeTemperatureInCelcius > minTempDistance
                        ? maxTempInCelcius
                        : minTempInCelcius;
                }

                CommonDeviceProperties.MostExtremeTemperatureInCelcius = tempInCelcius;
            }
            else
            {
                // Without statistics the values return to NaN, so figures from an earlier snapshot
                // are not kept.
                CommonDeviceProperties.ProcessUsage = Single.NaN;
                CommonDeviceProperties.CpuUsage = Single.NaN;
                CommonDeviceProperties.MostExtremeTemperatureInCelcius = Double.NaN;
            }

            // Raised on every snapshot because the property is computed from
            // TransmitterStatistics.
            SignalPropertyChanged("AreStreamingStatisticsAvailable");

            var receiverUuid = context.TxInformation?.ConnectedReceiverUuid;
            if (string.IsNullOrWhiteSpace(receiverUuid))
            {
                ConnectedReceiverName = string.Empty;
            }
            else
            {
                // The friendly name comes from the distribution center's snapshot of that
                // receiver; when that is missing or blank, the raw uuid is shown instead.
                var receiver = UnitDistributionCenter.Instance.GetUnit(receiverUuid);
                var name = receiver?.Context?.CommonSettings?.FriendlyName;
                ConnectedReceiverName = string.IsNullOrWhiteSpace(name) ? receiverUuid : name;
            }
        }
    }
}
