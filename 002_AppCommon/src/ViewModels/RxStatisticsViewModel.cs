using Extio3.Types;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// Handles receiver RX statistics.
	/// </summary>
	public class RxStatisticsViewModel : ObservableObject
	{
		/// <summary>
		/// Initializes a new instance with the names of the inputs and outputs.
		/// </summary>
		public RxStatisticsViewModel(Dictionary<int, string> inputNames, Dictionary<int, string> outputNames)
		{
			inputNamesByPortIndex = inputNames;
			outputNamesByPortIndex = outputNames;
		}

		readonly Dictionary<int, string> inputNamesByPortIndex;
		readonly Dictionary<int, string> outputNamesByPortIndex;
		readonly int maximumElementForAverage = 5;
		readonly int maximumElementForLatencyAverage = 30;
		long lastStatisticMark = -1;

		/// <summary>
		/// Gets the list of inputs statistics.
		/// </summary>
		public ObservableCollection<InputStatisticsViewModel>
			InputsStatistics { get; private set; } = new ObservableCollection<InputStatisticsViewModel>();

		/// <summary>
		/// Gets the list of outputs statistics.
		/// </summary>
		public ObservableCollection<OutputStatisticsViewModel>
			OutputsStatistics { get; private set; } = new ObservableCollection<OutputStatisticsViewModel>();

		/// <summary>
		/// Only the last non-null payload supplies the output and input entries, but latency is
		/// merged from every payload in the array. A repeated statsMark is ignored so one batch is
		/// applied once.
		/// </summary>
		public void Update(OutputInformation[] outputInformation, InputInformation[] inputInformation, RxStatistics[] allNewlyReceivedStats, long statsMark)
		{
			if (statsMark == lastStatisticMark)
			{
				// No need to update outputs/inputs statistics, the received message if for a previous state
				return;
			}

			if (allNewlyReceivedStats == null || allNewlyReceivedStats.Length == 0)
			{
				return;
			}

			// Only the last element is copied. A null last element drops the whole batch even when
			// earlier payloads are non-null.
			var newlyReceivedStats = allNewlyReceivedStats[allNewlyReceivedStats.Length - 1];
			if (newlyReceivedStats == null)
			{
				return;
			}

			// The mark is recorded only after the early returns, so an empty or null-ended batch
			// can be retried with the same mark.
			lastStatisticMark = statsMark;

			// We need to aggregat and group per port, display, input/output type all
			// the payload we received for this stats mark
			var accumulatedStats = new RxStatistics();

			// Copy the very last RxStatistics into the accumulated RxStatistics
			if (newlyReceivedStats.OutputsStatisticsByRegion != null)
			{
				foreach (var kvp in newlyReceivedStats.OutputsStatisticsByRegion)
				{
					accumulatedStats.OutputsStatisticsByRegion.Add(kvp.Key, kvp.Value);
				}
			}

			if (newlyReceivedStats.InputsStatisticsByPortIndex != null)
			{
				foreach (var kvp in newlyReceivedStats.InputsStatisticsByPortIndex)
				{
					accumulatedStats.InputsStatisticsByPortIndex.Add(kvp.Key, kvp.Value);
				}
			}

			// TBackend sends us a bunch of RxStatistics payload, each of them containing only
			// partial new information since the previous one. For example, if a vertexout
			// receives a new output stream, the payload will be sent right away, but the latency
			// wouldn't be included since it's not finished. We need to keep all RxStatistics and
			// keep track of the latency over time, see only the most recent information (highest)
			var latencyByPortIndex = accumulatedStats.LatencyByPortIndex;
			foreach (var stat in allNewlyReceivedStats)
			{
				if (stat == null)
				{
					continue;
				}

				// Keeps the highest latency seen per port across all payloads. With values 12 then
				// 9 for port 2, port 2 keeps 12.
				foreach (var latency in stat.LatencyByPortIndex)
				{
					if (!latencyByPortIndex.TryGetValue(latency.Key, out ulong previousLatencyValue))
					{
						latencyByPortIndex.Add(latency.Key, latency.Value);
					}
					else
					{
						if (previousLatencyValue < latency.Value)
						{
							latencyByPortIndex[latency.Key] = latency.Value;
						}
					}
				}
			}

			// A null payload yields a null count, which never equals Count, so one null entry
			// forces the clear below.
			bool noStreamIsMissing = allNewlyReceivedStats.All(x =>
				x?.OutputsStatisticsByRegion.Count == OutputsStatistics.Count);

			if (noStreamIsMissing == false)
			{
				// We lost a stream at some point, clearing everything is just easier
				OutputsStatistics.Clear();
			}

			// We need to modify the fields from the main thread
			List<int> droppableOutputPortIndex =
				OutputsStatistics.Select(i => i.DisplayPortIndex).Distinct().ToList();

			List<int> droppableInputPortIndex =
				InputsStatistics.Select(i => i.DisplayPortIndex).Distinct().ToList();

			if (accumulatedStats?.OutputsStatisticsByRegion != null)
			{
				// We (should) have a stat for each (output, region) pair, but use the FOREACH
				// dictionary enumeration anyway
				foreach (var stat in accumulatedStats.OutputsStatisticsByRegion)
				{
					ulong? latency = null;
					if (accumulatedStats.LatencyByPortIndex.TryGetValue((int)stat.Key.OutputIndex, out ulong extractedLatency))
					{
						latency = extractedLatency;
					}

					// Outputs are matched on both port and region, because one port can carry
					// several streams.
					var idxStat = OutputsStatistics.FirstOrDefault(i =>
						i.DisplayPortIndex == stat.Key.OutputIndex && i.StreamIndex == stat.Key.RegionIndex);

					// This foreach loop can contain more than one stat per outputs since we may have more than
					// one stream per vertexout. Let the droppedableList and OutputsStatistics collections clear
					// themselves
					if (droppableOutputPortIndex.Contains((int)stat.Key.OutputIndex) == true && idxStat != null)
					{
						idxStat.Update(stat.Value.Statistics, stat.Value.IsMasterStream, latency);
					}
					else
					{
						string outputName;
						if (!outputNamesByPortIndex.TryGetValue((int)stat.Key.OutputIndex, out outputName))
						{
							outputName = string.Format(StringProvider.LoadString("OutputStatisticsViewModel_OutputFormat"),
								stat.Key.OutputIndex + 1);
						}

						// We didn't know that output stream existed or we had lost it for some reasons
						OutputsStatistics.Add(new OutputStatisticsViewModel(
							outputInformation?[stat.Key.OutputIndex].AVSupport ?? 0,
							maximumElementForAverage, maximumElementForLatencyAverage,
							stat.Key.OutputIndex, stat.Key.RegionIndex, stat.Value.IsMasterStream,
							outputName, stat.Value.Statistics, latency));
					}
				}
			}

			if (accumulatedStats?.InputsStatisticsByPortIndex != null)
			{
				// We (should) have a stat for each input display
				foreach (var stat in accumulatedStats.InputsStatisticsByPortIndex)
				{
					// Unlike the TX model, inputs that stop appearing in the payload are never
					// removed here. Only CleanUp empties the list.
					if (droppableInputPortIndex.Contains(stat.Key) == true)
					{
						var idxStat = InputsStatistics.FirstOrDefault(i => i.DisplayPortIndex == stat.Key);
						idxStat?.Update(stat.Value);
					}
					else
					{
						string inputName;
						if (!inputNamesByPortIndex.TryGetValue(stat.Key, out inputName))
						{
							inputName = string.Format(StringProvider.LoadString("InputStatisticsViewModel_InputFormat"),
								stat.Key + 1);
						}

						// We didn't know that input stream existed or we had lost it for some reasons
						InputsStatistics.Add(new InputStatisticsViewModel(
							inputInformation?[stat.Key].AVSupport ?? 0,
							maximumElementForAverage,
							stat.Key, inputName, stat.Value));
					}
				}
			}
		}

		public void CleanUp()
		{
			InputsStatistics?.Clear();
			OutputsStatistics?.Clear();
		}
	}
}
