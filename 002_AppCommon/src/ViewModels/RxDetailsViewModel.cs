/*
 * Presents one receiver unit's details to the UI: device properties, the Ethernet interface,
 * per-port output and input view models, USB device counts, streaming statistics and the streams
 * feeding its outputs. StartMonitoring builds the port lists and the statistics view model from a
 * first snapshot. It then runs the snapshot handler once and registers that handler with
 * UnitDistributionCenter under the unit UUID, so later snapshots refresh the same objects in
 * place. StopMonitoring unregisters the handler and resets the state, and must run before another
 * unit is monitored, because StartMonitoring adds ports without clearing the collections. The
 * handler keeps the last applied connection mapping in currentMapping and uses it to choose
 * between updating and resetting the statistics and stream list.
 */
using KVMClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autofac;
using AppAndDevice;

using Extio3.Types;
using DeviceType = Extio3.Types.DeviceType;
using AppCommon.Util;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    public class RxDetailsViewModel : ObservableObject
    {
        /// <summary>
        /// One instance lives for the whole view model: the handler refreshes it on each snapshot
        /// and StopMonitoring cleans it, so bindings to EthernetInterface never need to be
        /// re-pointed.
        /// </summary>
        private readonly EthernetInfoViewModel ethernetInterface = new EthernetInfoViewModel();
        /// <summary>
        /// Filled once in StartMonitoring. The handler later finds entries by view-model PortIndex
        /// equal to the device PortIndex plus one, so ports missing here are never updated.
        /// </summary>
        private readonly ObservableCollection<OutputInformationViewModel> outputsInformation =
            new ObservableCollection<OutputInformationViewModel>();
        private readonly ObservableCollection<InputInformationViewModel> inputsInformation =
            new ObservableCollection<InputInformationViewModel>();
        private readonly CommonDeviceProperties commonDeviceProperties = new CommonDeviceProperties();

        /// <summary>
        /// Created only in StartMonitoring, and only when the first snapshot already carries
        /// statistics; otherwise it stays null and the handler's null-conditional calls on it do
        /// nothing.
        /// </summary>
        private RxStatisticsViewModel receiverStatistics;
        private bool showAdvancedStatistics;

        private int usbHidCount;
        private int usbNonHidCount;

        private int blockedUsbHidCount;
        private int blockedUsbNonHidCount;

        /// <summary>
        /// Reference to the mapping applied at the previous snapshot; the handler compares it, both
        /// by reference and by flattened stream list, with the new one to detect a remapping.
        /// </summary>
        private ConnectionMapping currentMapping;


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

        public RxStatisticsViewModel ReceiverStatistics
        {
            get { return receiverStatistics; }

            private set
            {
                // Raises the change notification only on a real change, so assigning the same
                // instance causes no UI refresh.
                if (value != receiverStatistics)
                {
                    receiverStatistics = value;

                    SignalPropertyChanged("ReceiverStatistics");
                }
            }
        }

        /// <summary>
        /// Computed from receiverStatistics and raises no notification itself, which is why
        /// StartMonitoring, StopMonitoring and the handler signal "AreStreamingStatisticsAvailable"
        /// after statistics change.
        /// </summary>
        public bool AreStreamingStatisticsAvailable
        {
            get
            {
                return receiverStatistics != null
                       && (receiverStatistics.InputsStatistics.Count > 0
                           || receiverStatistics.OutputsStatistics.Count > 0);
            }
        }

        public bool MultipleStreamsPerOutput
        {
            get
            {
                // True when any display port has more than one output statistics entry. Entries on
                // ports 0, 0 and 1 give group counts 2 and 1, so Max is 2 and the result is true.
                // The Any() guard is needed because Max throws on an empty sequence.
                if (receiverStatistics != null && receiverStatistics.OutputsStatistics.Any())
                    return receiverStatistics.OutputsStatistics
                        .GroupBy(d => new { d.DisplayPortIndex })
                        .Select(g => g.Count()).Max() > 1;
                return false;
            }
        }
        
        /// <summary>
        /// Gets and sets whether advanced streaming statistics should be shown.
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
        /// Kept in step with the applied connection mapping by the snapshot handler: one entry per
        /// source unit and input port.
        /// </summary>
        public ObservableCollection<StreamInfo> StreamInfos { get; } = new ObservableCollection<StreamInfo>();

        /// <summary>
        /// This and the three counts below are written by UpdateUSBCount and reset to zero by
        /// StopMonitoring.
        /// </summary>
        public int UsbHidCount
        {
            get { return usbHidCount; }

            set
            {
                if (value != usbHidCount)
                {
                    usbHidCount = value;

                    SignalPropertyChanged("UsbHidCount");
                }
            }
        }

        public int UsbNonHidCount
        {
            get { return usbNonHidCount; }

            set
            {
                if (value != usbNonHidCount)
                {
                    usbNonHidCount = value;

                    SignalPropertyChanged("UsbNonHidCount");
                }
            }
        }

        public int BlockedUsbHidCount
        {
            get { return blockedUsbHidCount; }

            set
            {
                if (value != blockedUsbHidCount)
                {
                    blockedUsbHidCount = value;

                    SignalPropertyChanged("BlockedUsbHidCount");
                }
            }
        }

        public int BlockedUsbNonHidCount
        {
            get { return blockedUsbNonHidCount; }

            set
            {
                if (value != blockedUsbNonHidCount)
                {
                    blockedUsbNonHidCount = value;

                    SignalPropertyChanged("BlockedUsbNonHidCount");
                }
            }
        }

        /// <summary>
        /// Starts to monitor an Rx unit based on the unit UUID.
        /// </summary>
        /// <param name="initialSnapshot">The first known snapshot of the unit.</param>
        public void StartMonitoring(UnitSnapshot initialSnapshot)
        {
            // A null snapshot leaves everything untouched and registers no handler.
            if (initialSnapshot == null) return;

            // Uuid must be set before the registration at the end, which keys on it, and
            // StopMonitoring later unregisters with the same value.
            CommonDeviceProperties.Uuid = initialSnapshot.Uuid;
            CommonDeviceProperties.Uri = initialSnapshot.UnitUri;

            var context = initialSnapshot.Context;

            if (context != null)
            {
                var commonInfo = context.CommonInformation;
                if (commonInfo?.OutputsInformation != null)
                {
                    // Audio-only ports are numbered after the video-capable ports, so subtracting
                    // the video count gives their order. With two video outputs, an audio-only
                    // output at PortIndex 2 becomes headphone and one at 3 becomes line out. Later
                    // audio ports and ports with video keep an empty description.
                    var numVideoOutputs = commonInfo.OutputsInformation.Count(t => t.AVSupport.HasFlag(AVCombination.Video));

                    foreach (var outputInformation in commonInfo.OutputsInformation)
                    {
                        var portDescription = string.Empty;

                        if (outputInformation.AVSupport == AVCombination.Audio)
                        {
                            var outputsAudioCounter = outputInformation.PortIndex - numVideoOutputs;

                            if (outputsAudioCounter == 0)
                            {
                                portDescription = StringProvider.LoadString("RxAudioOutputs_Headphone");
                            }
                            else if (outputsAudioCounter == 1)
                            {
                                portDescription = StringProvider.LoadString("RxAudioOutputs_LineOut");
                            }
                        }

                        OutputsInformation.Add(new OutputInformationViewModel(outputInformation, portDescription));
                    }
                }

                if (commonInfo?.InputsInformation != null)
                {
                    // Both counts are also passed to each input view model; backChAudioInputs
                    // counts the inputs that support audio only.
                    var numVideoInputs = commonInfo.InputsInformation.Count(c => c.AVSupport.HasFlag(AVCombination.Video));

                    var backChAudioInputs = commonInfo.InputsInformation.Count(c => c.AVSupport == AVCombination.Audio);

                    foreach (var inputInformation in commonInfo.InputsInformation)
                    {
                        var portDescription = string.Empty;

                        if (inputInformation.AVSupport == AVCombination.Audio)
                        {
                            // Same offset rule as for outputs: the first audio-only input after
                            // the video inputs is the microphone and the second is line in.
                            var inputsAudioCounter = inputInformation.PortIndex - numVideoInputs;

                            if (inputsAudioCounter == 0)
                            {
                                portDescription = StringProvider.LoadString("RxBackChannelAudioSource_Microphone");
                            }
                            else if (inputsAudioCounter == 1)
                            {
                                portDescription = StringProvider.LoadString("RxBackChannelAudioSource_LineIn");
                            }
                        }

                        InputsInformation.Add(new InputInformationViewModel(inputInformation, numVideoInputs, backChAudioInputs, portDescription));
                    }
                }

                // Missing settings default to permitting all devices, which makes both blocked
                // counts zero.
                UpdateUSBCount(context.RxInformation?.USBDevices,
                    context.RxSettings?.PermitAllUsbHidDevices ?? true,
                    context.RxSettings?.PermitAllUsbNonHidDevices ?? true,
                    context.RxSettings?.UsbDevicesWhiteList);

                if ((context.Statistics?.Length ?? 0) > 0)
                {
                    // Number of video-capable outputs, treated as monitors; it is 0 when output
                    // information is absent.
                    var numberMonitorOutputs = commonInfo?.OutputsInformation?
                        .Count(c => c.AVSupport.HasFlag(AVCombination.Video)) ?? 0;

                    var backChAudioInputsNames = new Dictionary<int, string>(2);
                    // Name keys follow the statistics layout: monitors take 0 to n-1, headphone
                    // takes n and line out n+1. With two monitors: 0 is Monitor 1, 1 is Monitor 2,
                    // 2 is Headphone, 3 is Line out.
                    var outputStatisticsNames = new Dictionary<int, string>(numberMonitorOutputs + 1);

                    for (var i = 0; i < numberMonitorOutputs; i++)
                    {
                        outputStatisticsNames.Add(i, string.Format(StringProvider.LoadString("RxStatisticsViewModel_MonitorFormat"),
                                                i + 1));
                    }

                    outputStatisticsNames.Add(numberMonitorOutputs, StringProvider.LoadString("RxStatisticsViewModel_Headphone"));
                    outputStatisticsNames.Add(numberMonitorOutputs + 1, StringProvider.LoadString("RxStatisticsViewModel_Lineout"));

                    // Back-channel audio names are keyed 0 for microphone and 1 for line in,
                    // matching the audio input order used above.
                    backChAudioInputsNames.Add(0, StringProvider.LoadString("RxBackChannelAudioSource_Microphone"));
                    backChAudioInputsNames.Add(1, StringProvider.LoadString("RxBackChannelAudioSource_LineIn"));

                    ReceiverStatistics = new RxStatisticsViewModel(backChAudioInputsNames, outputStatisticsNames);

                    if ((context.Statistics?.Length ?? 0) > 0)
                    {
                        // Extracts the receiver part of each statistics entry; a null entry yields
                        // a null element, keeping positions aligned with context.Statistics.
                        var rxStatistics = new RxStatistics[context.Statistics.Length];
                        for (var i = 0; i < context.Statistics.Length; i++)
                            rxStatistics[i] = context.Statistics[i]?.RxStatistics;

                        ReceiverStatistics?.Update(commonInfo?.OutputsInformation,
                            commonInfo?.InputsInformation,
                            rxStatistics,
                            context.General.StatisticsMark);

                    }

                    SignalPropertyChanged("AreStreamingStatisticsAvailable");
                }
            }
            else
            {
                // Without a context, four placeholder outputs are created so the view still shows
                // ports; inputs stay empty.
                for (var i = 0; i < 4; i++)
                {
                    outputsInformation.Add(new OutputInformationViewModel(i));
                }
            }

            // The first snapshot goes through the same handler as later updates, filling device
            // properties, Ethernet info, port state and streams before registration starts live
            // updates.
            UnitSnapshotUpdateHandler(initialSnapshot, UnitSnapshotProgressType.InitialSnapshot);

            UnitDistributionCenter.Instance.RegisterUpdate(commonDeviceProperties.Uuid, UnitSnapshotUpdateHandler);
        }

        /// <summary>
        /// Stops monitoring an Rx unit. This function MUST be called prior to switching to another unit.
        /// </summary>
        public void StopMonitoring()
        {
            // Must run before Uuid is cleared below, since unregistration is keyed on it.
            UnitDistributionCenter.Instance.UnregisterUpdate(commonDeviceProperties.Uuid, UnitSnapshotUpdateHandler);

            CommonDeviceProperties.FriendlyName = string.Empty;
            CommonDeviceProperties.IPAddress = string.Empty;
            CommonDeviceProperties.DeviceType = DeviceType.Unknown;
            CommonDeviceProperties.Uuid = string.Empty;
            CommonDeviceProperties.ProductName = string.Empty;
            CommonDeviceProperties.AVProcRevision = 0;
            CommonDeviceProperties.FirmwareVersion = string.Empty;
            CommonDeviceProperties.DecoratedFirmwareVersion = string.Empty;
            CommonDeviceProperties.Time = string.Empty;
            // NaN marks "no data", the same value the handler writes when a snapshot carries no
            // statistics.
            CommonDeviceProperties.ProcessUsage = Single.NaN;
            CommonDeviceProperties.CpuUsage = Single.NaN;
            CommonDeviceProperties.MostExtremeTemperatureInCelcius = Double.NaN;

            UsbHidCount = 0;
            UsbNonHidCount = 0;
            BlockedUsbHidCount = 0;
            BlockedUsbNonHidCount = 0;

            ethernetInterface.CleanUp();
            // Clearing both port lists lets the next StartMonitoring rebuild them for a different
            // unit.
            outputsInformation.Clear();
            inputsInformation.Clear();
            // The statistics instance is cleaned but kept.
            receiverStatistics?.CleanUp();

            SignalPropertyChanged("AreStreamingStatisticsAvailable");
        }

        /// <summary>
        /// Refreshes every part of the view from a snapshot, in place. It is called directly by
        /// StartMonitoring and afterwards by UnitDistributionCenter for each update of the
        /// registered UUID.
        /// </summary>
        private void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            if (snapshot == null) return;

            commonDeviceProperties.UpdateDeviceInformation(snapshot, null);

            if (snapshot.Context != null)
            {
                var context = snapshot.Context;

                var commonInfo = context.CommonInformation;
                // Without common information nothing below runs, so usage, temperature, port, USB
                // and stream values keep their previous state.
                if (commonInfo == null) return;

                var ethernetInterfaceSettings = context.CommonSettings.EthernetInterface;

                // Picks the first interface marked in use, or null when none is.
                var ethernetInterfaceInformation =
                    commonInfo.EthernetInterfaces.FirstOrDefault(ei => ei.InUse);

                ethernetInterface.Update(ethernetInterfaceSettings, ethernetInterfaceInformation);

                var appliedConnectionMapping = context.RxInformation?.AppliedConnectionMapping;

                // Flattens the streams of every non-null display layout into one ordered list; a
                // missing mapping gives an empty list, so "no mapping" and "mapping without
                // streams" compare equal here.
                var updatedStreams = appliedConnectionMapping?.DisplayOutputLayoutById?.Values
                    .Where(l => l != null).SelectMany(d => d.Streams).ToList() ?? new List<StreamId>();

                var previousConnectionMapping = currentMapping;

                var previousStreams = previousConnectionMapping?.DisplayOutputLayoutById?.Values
                    .Where(l => l != null).SelectMany(d => d.Streams).ToList() ?? new List<StreamId>();

                // Check if connection mapping was updated
                var connectionMappingWasUpdated = currentMapping != appliedConnectionMapping ||
                                                  !previousStreams.SequenceEqual(updatedStreams);

                // Keep track of the currentMapping reference to detect next time this function gets called
                currentMapping = appliedConnectionMapping;

                // Once device starts obtaining statistics, redo the relevant UI elements 
                if ((context.Statistics?.Length ?? 0) > 0)
                {
                    // On an unchanged mapping the existing statistics view is fed the new numbers.
                    // On a change it is cleaned, and updating resumes at the next snapshot that
                    // repeats the new mapping, because currentMapping already holds it.
                    if (!connectionMappingWasUpdated)
                    {
                        var rxStatistics = new RxStatistics[context.Statistics.Length];
                        for (var i = 0; i < context.Statistics.Length; i++)
                            rxStatistics[i] = context.Statistics[i]?.RxStatistics;

                        ReceiverStatistics?.Update(commonInfo.OutputsInformation,
                            commonInfo.InputsInformation,
                            rxStatistics,
                            context.General.StatisticsMark);
                    }
                    else
                    {   
                        ReceiverStatistics?.CleanUp();
                    }
                        
                    SignalPropertyChanged("AreStreamingStatisticsAvailable");

                    // Sums usage over entries that carry common statistics but divides by the
                    // total entry count. With two entries where only one reports 40 percent
                    // process usage, the value shown is 20.
                    var pu = 0.0f;
                    var cpu = 0.0f;
                    // Readings are grouped by thermometer name across all entries, so each named
                    // sensor is averaged separately before the extremes are taken.
                    var temps = new Dictionary<string, List<double>>(context.Statistics.Length * 3);
                    foreach (var i in context.Statistics)
                    {
                        if (i.CommonStatistics != null)
                        {
                            pu += i.CommonStatistics.ProcessUsage;
                            cpu += i.CommonStatistics.CpuUsage;

                            if (i.CommonStatistics.Thermometers != null)
                            {
                                foreach (var thermometer in i.CommonStatistics.Thermometers)
                                {
                                    if (!temps.ContainsKey(thermometer.Name))
                                        temps.Add(thermometer.Name, new List<double>());

                                    temps[thermometer.Name].Add(thermometer.Temperature);
                                }
                            }
                        }
                    }

                    CommonDeviceProperties.ProcessUsage = pu / context.Statistics.Length;
                    CommonDeviceProperties.CpuUsage = cpu / context.Statistics.Length;

                    // Stays NaN when no thermometer was reported, which the UI receives like the
                    // no-statistics case.
                    var tempInCelcius = Double.NaN;
                    if (temps.Any())
                    {
                        var minTempThresouldInCelcius =
                            CommonDeviceProperties.MinSafeTemperatureInCelcius;

                        var maxTempThresholdInCelcius =
                            CommonDeviceProperties.MaxSafeTemperatureInCelcius;

                        // Example: sensor A read 60 and 64, sensor B read 30; the averages are 62
                        // and 30, giving a minimum of 30 and a maximum of 62.
                        var avgTemps = temps.Values.Select(i => i.Average()).ToList();

                        var minTempInCelcius = avgTemps.Min();

                        var maxTempInCelcius = avgTemps.Max();

                        var minTempDistance = minTempThresouldInCelcius - minTempInCelcius;

                        // Reports whichever extreme lies farther past its safe threshold. With
                        // thresholds 0 and 70 and averages 20 and 75, the high side exceeds by 5
                        // and the low side sits 20 inside its threshold, so 75 is reported. With
                        // averages 5 and 95, 25 beats -5 and 95 is reported.
                        tempInCelcius = maxTempInCelcius - maxTempThresholdInCelcius > minTempDistance
                            ? maxTempInCelcius
                            : minTempInCelcius;
                    }

                    CommonDeviceProperties.MostExtremeTemperatureInCelcius = tempInCelcius;
                }
                else
                {
                    CommonDeviceProperties.ProcessUsage = Single.NaN;
                    CommonDeviceProperties.CpuUsage = Single.NaN;
                    CommonDeviceProperties.MostExtremeTemperatureInCelcius = Double.NaN;
                }

                // The entry with the highest Mark. An empty array yields null without Max ever
                // being evaluated, because the predicate is never invoked.
                var latestStatistics = context.Statistics?.FirstOrDefault(
                    c => c.Mark == context.Statistics.Max(v => v.Mark));

                {
                    {
                        if (commonInfo?.OutputsInformation != null)
                        {
                            var outputsVideoCounter = commonInfo.OutputsInformation.Count(c => c.AVSupport.HasFlag(AVCombination.Video));

                            foreach (var output in commonInfo.OutputsInformation)
                            {
                                // View-model port indexes are the device PortIndex plus one.
                                var info = OutputsInformation.FirstOrDefault(vm => vm.PortIndex == output.PortIndex + 1);
                                if (info != null)
                                {
                                    info.Update(output);

                                    var sourcePort = AudioOutputSource.Undefined;

                                    // Only audio-only outputs get a source; other outputs keep
                                    // Undefined and so always end with HasStatistic false.
                                    if (output.AVSupport == AVCombination.Audio)
                                    {
                                        // Same offset as in StartMonitoring: 0 is the headphone
                                        // output and 1 is the line-out output, each taking its
                                        // source from the receiver settings.
                                        var outputsAudioCounter = output.PortIndex - outputsVideoCounter;

                                        if (outputsAudioCounter == 0)
                                        {
                                            sourcePort = context.RxSettings?.HeadphoneAudioSource ?? AudioOutputSource.Undefined;
                                        }
                                        else if (outputsAudioCounter == 1)
                                        {
                                            sourcePort = context.RxSettings?.LineoutAudioSource ?? AudioOutputSource.Undefined;
                                        }
                                    }

                                    // -1 stays in place for sources not listed in the switch.
                                    // Display sources map to their enum value minus one, and the
                                    // back channel maps to the first index after the video
                                    // outputs.
                                    int sourcePortIndex = -1;
                                    
                                    switch (sourcePort)
                                    {
                                        case AudioOutputSource.Display1:
                                        case AudioOutputSource.Display2:
                                        case AudioOutputSource.Display3:
                                        case AudioOutputSource.Display4:
                                            sourcePortIndex = (int)(sourcePort - 1);
                                            break;
                                        case AudioOutputSource.AudioBackch:
                                            sourcePortIndex = outputsVideoCounter;
                                            break;    
                                    }
                                    
                                    // True only when the source is defined and the newest
                                    // statistics hold a non-null region entry whose OutputIndex
                                    // equals the source index.
                                    info.HasStatistic = (latestStatistics?.RxStatistics
                                        ?.OutputsStatisticsByRegion?.Any(x => x.Key.OutputIndex == sourcePortIndex && x.Value != null)
                                        ?? false) && sourcePort != AudioOutputSource.Undefined;
                                }
                            }
                        }

                        if (commonInfo?.InputsInformation != null)
                        {
                            var inputsVideoCounter = commonInfo.InputsInformation.Count(c => c.AVSupport.HasFlag(AVCombination.Video));
                            var backChAudioInputsCounter = commonInfo.InputsInformation.Count(c => c.AVSupport == AVCombination.Audio);
                            
                            foreach (var input in commonInfo.InputsInformation)
                            {
                                var info = InputsInformation.FirstOrDefault(vm => vm.PortIndex == input.PortIndex + 1);
                                if (info != null)
                                {
                                    info.Update(input, inputsVideoCounter, backChAudioInputsCounter);
                                    
                                    // A missing dictionary, or no entry for this device PortIndex,
                                    // makes the compared Value null, so HasStatistic becomes
                                    // false.
                                    info.HasStatistic = latestStatistics?.RxStatistics
                                        ?.InputsStatisticsByPortIndex?.FirstOrDefault(x => x.Key == input.PortIndex).Value != null;
                                }
                            }
                        }
                            
                        // USB counts are recomputed on every snapshot, so plugging or unplugging
                        // devices and whitelist changes show up immediately.
                        UpdateUSBCount(context.RxInformation?.USBDevices,
                            context.RxSettings?.PermitAllUsbHidDevices ?? true,
                            context.RxSettings?.PermitAllUsbNonHidDevices ?? true,
                            context.RxSettings?.UsbDevicesWhiteList);

                        // The stream list is maintained only while the mapping is unchanged and
                        // has streams; a remapping or an empty mapping clears it, and it is
                        // rebuilt at the next snapshot that repeats the mapping.
                        if (updatedStreams.Count > 0 && !connectionMappingWasUpdated)
                        {
                            // Removes entries with no matching stream by UUID and port, where
                            // InputPort is PortIndex plus one. ToList takes a copy first so
                            // removing items does not alter the collection being enumerated.
                            foreach (var si in StreamInfos.Where(i => !updatedStreams.Any(s => s.Uuid == i.Uuid &&  
                                                                                              s.PortIndex + 1 == i.InputPort)).ToList())
                                StreamInfos.Remove(si);

                            foreach (var stream in updatedStreams)
                            {
                                // Streams from units UnitDistributionCenter does not know are
                                // skipped, so they get no entry until that unit is known.
                                var unit = UnitDistributionCenter.Instance.GetUnit(stream.Uuid);
                                if (unit == null)
                                    continue;

                                // Existing entries are updated in place rather than replaced, so
                                // name and address changes of a source unit show without
                                // rebuilding the list.
                                var s = StreamInfos.FirstOrDefault(x => x.Uuid == unit.Uuid && x.InputPort == stream.PortIndex + 1);
                                if (s != null)
                                {
                                    s.FriendlyName = unit.Context?.CommonSettings?.FriendlyName;
                                    s.IpAddress = unit.Context?.CommonSettings?.EthernetInterface?.GetIPAddressToUse();
                                }
                                else
                                {
                                    StreamInfos.Add(new StreamInfo
                                    {
                                        Uuid = unit.Uuid,
                                        FriendlyName = unit.Context?.CommonSettings?.FriendlyName,
                                        IpAddress = unit.Context?.CommonSettings?.EthernetInterface?.GetIPAddressToUse(),
                                        InputPort = stream.PortIndex + 1
                                    });
                                }
                            }

                        }
                        else
                            StreamInfos.Clear();
                    }

                }
            }
        }

        /// <summary>
        /// Counts connected USB devices as HID or non-HID and how many of each the settings block.
        /// A null device list leaves all four counts unchanged.
        /// </summary>
        private void UpdateUSBCount(IList<USBDeviceInfo> allUsbDevices, bool permitAllUsbHidDevices, bool permitAllUsbNonHidDevices,
            IList<USBDeviceInfoBase> usbDevicesWhiteList)
        {
            if (allUsbDevices != null)
            {
                UsbHidCount = allUsbDevices.Count(i => i.Class.HasFlag(USBDeviceClass.USB_HID));
                // Relies on UsbHidCount having just been assigned; each device counts as either
                // HID or non-HID.
                UsbNonHidCount = allUsbDevices.Count - UsbHidCount;

                // Blocked equals connected devices of the class minus whitelist entries of that
                // class that match a connected device by GeneratedID. With 3 HID devices connected
                // and 2 HID whitelist entries, one of them connected, 2 are blocked. When all
                // devices of the class are permitted the count is 0.
                BlockedUsbHidCount = permitAllUsbHidDevices ? 0 : UsbHidCount - (usbDevicesWhiteList?.Count(i => i.Class.HasFlag(USBDeviceClass.USB_HID)
                                                                                                                && allUsbDevices.FirstOrDefault(c => c.GeneratedID == i.GeneratedID) != null ) ?? 0);


                // Same rule for non-HID devices: whitelist entries without the HID flag are
                // counted only when a connected device shares their GeneratedID.
                BlockedUsbNonHidCount = permitAllUsbNonHidDevices ? 0 : UsbNonHidCount - ( usbDevicesWhiteList?.Count(i => !i.Class.HasFlag(USBDeviceClass.USB_HID)
                                                                                                                && allUsbDevices.FirstOrDefault(c => c.GeneratedID == i.GeneratedID) != null) ?? 0) ;
            }
        }
    }
}
