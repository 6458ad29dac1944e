/*
 * Shows a decoder unit's status, addresses, resource usage, outputs and active streams as bindable
 * properties built from unit snapshots. StartMonitoring applies the first snapshot directly and
 * then registers UnitSnapshotUpdateHandler with UnitDistributionCenter under the unit's uuid, so
 * later snapshots arrive through the same handler. The handler splits the decoder context into
 * sections, each tied to a named mark. It rebuilds a section only when that mark differs from the
 * value cached in marksMap. A changed boot key empties that cache so every section is rebuilt.
 * StopMonitoring unregisters with the stored uuid and clears the collections and the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QUALETRO.Types.Decoder.ContextDetails;
using QUALETRO.Types.Decoder.Extensions;
using System.Runtime.CompilerServices;
using AppCommon.Util;
using AppCommon.ViewModels.Decoder;

namespace AppCommon.ViewModels
{
	public class Sv2DecoderDetailsViewModel : ObservableObject
    {
		/// <summary>
		/// Holds the last applied value of each named mark from the context, plus the last seen
		/// boot key. A section is rebuilt when its key is absent here or its stored value differs
		/// from the context's current mark.
		/// </summary>
		private readonly Dictionary<string, ulong> marksMap = new Dictionary<string, ulong>();

		private double cpuUsage;
		private double videoDecoding;
		private bool isVideoDecodingOverloaded;
		private double videoProcessing;
		private bool isVideoProcessingOverloaded;
		private double temperature;
		private double maximumTemperature;
		/// <summary>
		/// Each usage array is {used, total} in bytes, with used computed as total minus free. For
		/// example, a total of 8 GiB with 3 GiB free gives {5 GiB, 8 GiB}.
		/// </summary>
		private ulong[] memoryUsage = new ulong[2];
		private ulong[] videoMemoryLowUsage = new ulong[2];
		private ulong[] videoMemoryHighUsage = new ulong[2];
		private ulong[] diskUsage = new ulong[2];
		private string friendlyName = String.Empty;
		private string hostIP = String.Empty;
		private string imageVersion = String.Empty;
		private int numberOfDevicesDetected;
		private ObservableCollection<OutputViewModel> outputs = new ObservableCollection<OutputViewModel>();
		private string productName = String.Empty;
		private ObservableCollection<ActiveStreamInformation> streams = new ObservableCollection<ActiveStreamInformation>();
		private bool haveActiveStreams;
		private string time = String.Empty;
		private string uuid = String.Empty;

		public double CpuUsage
	    {
		    get { return cpuUsage; }
		    private set { SetField(ref cpuUsage, value); }
	    }

	    public double VideoDecoding
	    {
		    get { return videoDecoding; }
		    private set { SetField(ref videoDecoding, value); }
	    }

	    public bool IsVideoDecodingOverloaded
	    {
		    get { return isVideoDecodingOverloaded; }
		    private set { SetField(ref isVideoDecodingOverloaded, value); }
	    }

	    public double VideoProcessing
	    {
		    get { return videoProcessing; }
		    private set { SetField(ref videoProcessing, value); }
	    }

	    public bool IsVideoProcessingOverloaded
	    {
		    get { return isVideoProcessingOverloaded; }
		    private set { SetField(ref isVideoProcessingOverloaded, value); }
	    }

	    public ulong[] MemoryUsage
	    {
		    get { return memoryUsage; }
		    private set { SetField(ref memoryUsage, value); }
	    }

	    public ulong[] VideoMemoryLowUsage
	    {
		    get { return videoMemoryLowUsage; }
		    private set { SetField(ref videoMemoryLowUsage, value); }
	    }

	    public ulong[] VideoMemoryHighUsage
	    {
		    get { return videoMemoryHighUsage; }
		    private set { SetField(ref videoMemoryHighUsage, value); }
	    }

	    public ulong[] DiskUsage
	    {
		    get { return diskUsage; }
		    private set { SetField(ref diskUsage, value); }
	    }

	    public string FriendlyName
	    {
		    get { return friendlyName; }
		    private set { SetField(ref friendlyName, value); }
	    }

	    public string HostIP
	    {
		    get { return hostIP; }
		    private set { SetField(ref hostIP, value); }
	    }

	    public string ImageVersion
	    {
		    get { return imageVersion; }
		    private set { SetField(ref imageVersion, value); }
	    }

	    public int NumberOfDevicesDetected
	    {
		    get { return numberOfDevicesDetected; }
		    private set { SetField(ref numberOfDevicesDetected, value); }
	    }

	    public ObservableCollection<OutputViewModel> Outputs
	    {
		    get { return outputs; }
		    private set { SetField(ref outputs, value); }
	    }

	    public string ProductName
	    {
		    get { return productName; }
		    private set { SetField(ref productName, value); }
	    }

	    public ObservableCollection<ActiveStreamInformation> Streams
	    {
		    get { return streams; }
		    private set { SetField(ref streams, value); }
	    }

	    public bool HaveActiveStreams
	    {
		    get { return haveActiveStreams; }
		    private set { SetField(ref haveActiveStreams, value); }
	    }

	    public double Temperature
	    {
		    get { return temperature; }
		    private set { SetField(ref temperature, value); }
	    }

	    public double TemperatureMaximum
	    {
		    get { return maximumTemperature; }
		    private set { SetField(ref maximumTemperature, value); }
	    }

	    public string Time
	    {
		    get { return time; }
		    private set { SetField(ref time, value); }
	    }

        /// <summary>
        /// Returns without registering when the snapshot is null. uuid is stored before anything
        /// else because StopMonitoring unregisters with that same key.
        /// </summary>
        public void StartMonitoring(KVMClient.UnitSnapshot initialSnapshot,
            GroupSortedObservableCollection<DeviceTileViewModel> units)
        {
            if (initialSnapshot == null)
            {
                return;
            }

            uuid = initialSnapshot.Uuid;

            // The initial snapshot goes through the normal handler with a default progress type,
            // which fills every section and seeds marksMap.
            UnitSnapshotUpdateHandler(initialSnapshot, default(KVMClient.UnitSnapshotProgressType));

            // Registration comes after the initial apply, so later updates refresh only the
            // sections whose marks have changed since then.
            UnitDistributionCenter.Instance.RegisterUpdate(uuid, UnitSnapshotUpdateHandler);
        }

        public void StopMonitoring()
        {
			// Unregisters with the uuid stored by the last StartMonitoring call, which must be the
			// same handler and key that were registered.
			UnitDistributionCenter.Instance.UnregisterUpdate(uuid, UnitSnapshotUpdateHandler);

            Outputs.Clear();
            Streams.Clear();
            HaveActiveStreams = false;
            // Emptying the cache means a later StartMonitoring rebuilds every section instead of
            // skipping ones whose marks match stale values.
            marksMap.Clear();
        }

        /// <summary>
        /// Ignores null snapshots and contexts that are not decoder contexts. Otherwise it
        /// refreshes each section whose mark changed, then applies any fresh per-output latency
        /// data.
        /// </summary>
        private void UnitSnapshotUpdateHandler(KVMClient.UnitSnapshot snapshot,
				KVMClient.UnitSnapshotProgressType progressType)
		{
		    if (snapshot == null)
		    {
		        return;
		    }

			var context = snapshot.Context as QUALETRO.Types.Decoder.Context;
		    if (context == null)
		    {
		        return;
		    }
		    var info = context.Info;

		    // URI
		    var addresses = string.Empty;
		    var uriHostname = snapshot.UnitUri.TryResolveDns();
            if (uriHostname != null)
            {
				addresses += string.Format("   {0}", uriHostname.Host);
            }
			var uriIPv4 = snapshot.UnitUri.TryResolveIPv4();
            if (uriIPv4 != null)
            {
				addresses += string.Format("   {0}", uriIPv4.Host?.TrimStart('[').TrimEnd(']'));
            }
			var uriIPv6 = snapshot.UnitUri.TryResolveIPv6();
            if (uriIPv6 != null)
            {
				addresses += string.Format("   {0}", uriIPv6.Host?.TrimStart('[').TrimEnd(']'));
            }
		    HostIP = addresses.Trim();

		    // Friendly name
		    if (context.Settings?.FriendlyName != null)
		    {
			    // A friendly name from the context settings takes precedence. The snapshot's last
			    // known name is used only when the settings or their name are null.
			    FriendlyName = context.Settings?.FriendlyName;
		    }
		    else
		    {
			    FriendlyName = snapshot.LastKnownFriendlyName;
		    }
		    // Boot key
		    ulong cachedBootKey;
		    // When the context's boot key differs from the cached one, every cached mark is
		    // dropped, so all sections below are rebuilt for this snapshot. The new boot key is
		    // stored either way.
		    if (context.MarkMap.TryGetValue("General.BootKey", out cachedBootKey))
		    {
			    ulong currentBootKey;
			    if (marksMap.TryGetValue("General.BootKey", out currentBootKey))
			    {
				    if (currentBootKey != cachedBootKey)
				    {
					    marksMap.Clear();
				    }				                    
			    }
			    marksMap["General.BootKey"] = cachedBootKey;
		    }

			// Static information: Versions Information
			if (!marksMap.ContainsKey("Info.VersionsInformationKey")
				|| marksMap["Info.VersionsInformationKey"] != context.GetMark("Info.VersionsInformationKey"))
			{
			    // GetMark returns a nullable value. When it returns null, the comparison with the
			    // stored 0 is always unequal, so the section is re-run on every snapshot until a
			    // mark appears.
			    InformationVersions infoVersions = info?.VersionsInformation;
			    if (infoVersions != null)
			    {
				    ImageVersion = infoVersions.ImageVersion;
			    }
				// The mark is recorded even when the versions information is null. In that case
				// ImageVersion keeps its previous value until the mark changes again.
				marksMap["Info.VersionsInformationKey"] =
				context.GetMark("Info.VersionsInformationKey") ?? 0;
			}

		    // Static information: Common Information

			if (!marksMap.ContainsKey("Info.StaticInformationKey")
				|| marksMap["Info.StaticInformationKey"] != context.GetMark("Info.StaticInformationKey"))
		    {
			    StaticInformation staticInfo = info?.StaticInformation;
			    if (staticInfo != null)
			    {
				    ProductName = staticInfo.ProductName;
			    }
				marksMap["Info.StaticInformationKey"] = context.GetMark("Info.StaticInformationKey") ?? 0;
		    }

		    // These stay null unless the statistics section runs with non-null statistics. While
		    // they are null, the per-output latency loops at the end are skipped.
		    Dictionary<uint, uint> outputsLatency = null;
		    Dictionary<uint, FixedLatencyStatus> outputsFixedLatencyStatus = null;
		    
			if (!marksMap.ContainsKey("StatisticsKey")
				|| marksMap["StatisticsKey"] != context.GetMark("StatisticsKey"))
		    {
			    // Totals come from the static information and default to 0 when any link in the
			    // chain is missing.
			    var totalBytesForCPU = context.Info?.StaticInformation?.TotalBytesForCPU ?? 0;
			    var totalBytesInLocalPhysicalLow = context.Info?.StaticInformation?.TotalBytesInLocalPhysicalLow ?? 0;
			    var totalBytesInLocalPhysicalHigh = context.Info?.StaticInformation?.TotalBytesInLocalPhysicalHigh ?? 0;

			    var totalBytesOnDisk = context?.Info?.StaticInformation?.TotalBytesOnDisk ?? 0;

				double maximumTemperature = context?.Info?.GenericInformation?.MaximumTemperature ?? 0;
				var statistics = context.Statistics;

				if (statistics != null)
				{
					// Usage fractions are scaled to percentages. An overloaded flag forces the
					// value to 100, so 0.42 becomes 42, while an overloaded decoder shows 100
					// whatever its fraction.
					CpuUsage = statistics.CPUUsage * 100;
					VideoDecoding = (statistics.IsVideoDecodingOverloaded
						? 1
						: statistics.VideoDecoding) * 100;
					IsVideoDecodingOverloaded = statistics.IsVideoDecodingOverloaded;

					VideoProcessing = (statistics.IsVideoProcessingOverloaded
						? 1
						: statistics.VideoProcessing) * 100;
					IsVideoProcessingOverloaded = statistics.IsVideoProcessingOverloaded;

					// CPU Memory
					MemoryUsage = new[]
					{
						totalBytesForCPU - statistics.FreeBytesForCPU,
						totalBytesForCPU
					};
					// Video Memory (Low)
					VideoMemoryLowUsage = new[]
					{
						totalBytesInLocalPhysicalLow - statistics.FreeBytesInLocalPhysicalLow,
						totalBytesInLocalPhysicalLow
					};
					// Video Memory (High)
					VideoMemoryHighUsage = new[]
					{
						totalBytesInLocalPhysicalHigh - statistics.FreeBytesInLocalPhysicalHigh,
						totalBytesInLocalPhysicalHigh
					};
					// Disk Memory 
					DiskUsage = new[]
					{
						totalBytesOnDisk - statistics.FreeBytesOnDisk,
						totalBytesOnDisk
					};

					// Temperature
					if (statistics.ThermometerTemperatures?.Count > 0)
					{
						// Shows the hottest thermometer reading. When there are no readings, the
						// previous Temperature is kept.
						Temperature = statistics.ThermometerTemperatures.Max(p => p.Value);
					}

					TemperatureMaximum = maximumTemperature;

					// Adds the unit's UTC offset to its UTC time to show the unit's local clock.
					// For example, 12:00 with a +02:00 offset shows 14:00. The interpolation
					// formats it with the current culture.
					var utcDateTime = statistics.UtcTime.DateTime + statistics.UtcOffset;

					Time = $"{utcDateTime}";

                    // Outputs latency
                    outputsLatency = new Dictionary<uint, uint>(statistics.Latencies ?? new Dictionary<uint, uint>());

                    // Fixed Latency status
                    outputsFixedLatencyStatus = new Dictionary<uint, FixedLatencyStatus>(statistics.FixedLatencyStatuses ?? new Dictionary<uint, FixedLatencyStatus>());
                }

				// Stored even when statistics were null, so the same mark does not trigger another
				// attempt.
				marksMap["StatisticsKey"] = context.GetMark("StatisticsKey") ?? 0;
		    }
		    
			if (!marksMap.ContainsKey("Info.PipelineInformationKey")
				|| marksMap["Info.PipelineInformationKey"] != context.GetMark("Info.PipelineInformationKey"))
		    {
			    // Replaces the whole Outputs collection with new view models. Latency and
			    // fixed-latency values are applied to the new items only when statistics were also
			    // read in this call, because those loops run after this section.
			    OutputInformation[] outputs = info?.PipelineInformation?.OutputsInformation;
			    if (outputs != null)
			    {
				    Outputs = new ObservableCollection<OutputViewModel>(
						    from p in outputs
					    select new OutputViewModel(p));
			    }
				marksMap["Info.PipelineInformationKey"] = context.GetMark("Info.PipelineInformationKey") ?? 0;
		    }

			if (!marksMap.ContainsKey("Info.StreamInformationKey")
				|| marksMap["Info.StreamInformationKey"] != context.GetMark("Info.StreamInformationKey"))
		    {
			    ActiveStreamInformation[] streams = info?.StreamsInformation?.ActiveStreamInformationList;
			    if (streams != null)
			    {
					// Streams is replaced only when the list is present. Otherwise
					// HaveActiveStreams below is computed from the previous collection.
					Streams = new ObservableCollection<ActiveStreamInformation>(streams);
			    }
			    HaveActiveStreams = Streams.Any();

				marksMap["Info.StreamInformationKey"] = context.GetMark("Info.StreamInformationKey") ?? 0;
		    }

		    // Outputs latency
            if (outputsLatency != null)
            {
				// Statistics report latency per output index in microseconds, and the code
				// converts it to milliseconds, so 16667 gives 16.667. Outputs whose index has no
				// entry are set to null.
				Outputs?.ForEach(p =>
                {
                    uint latencyInUS;
                    if (outputsLatency.TryGetValue((uint)p.Index, out latencyInUS))
                    {
                        p.LatencyInMS = latencyInUS/1000.0;
                    }
                    else
                    {
                        p.LatencyInMS = null;
                    }
                });
            }

            // Outputs Fixed Latency status
            if (outputsFixedLatencyStatus != null)
            {
				// Each output takes the status stored under its index. Outputs with no entry are
				// set to null, so a status from an earlier snapshot does not linger.
				Outputs?.ForEach(o =>
                {
                    FixedLatencyStatus status;
                    if (outputsFixedLatencyStatus.TryGetValue((uint)o.Index, out status))
                    {
                        o.FixedLatencyStatus = status;
                    }
                    else
                    {
                        o.FixedLatencyStatus = null;
                    }
                });
            }
		} 
    }
}
