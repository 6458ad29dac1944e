using Extio3.Types;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// Handles transmitter TX statistics.
	/// </summary>
	public class TxStatisticsViewModel : ObservableObject
	{
		/// <summary>
		/// Initializes a new instance with the names of the inputs and outputs.
		/// </summary>
		public TxStatisticsViewModel(Dictionary<int, string> inputNames, Dictionary<int, string> outputNames)
		{
			inputNamesByPortIndex = inputNames;
			outputNamesByPortIndex = outputNames;
		}

		readonly Dictionary<int, string> inputNamesByPortIndex;
		readonly Dictionary<int, string> outputNamesByPortIndex;
		readonly int maximumElementForAverage = 5;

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

		public void Update(OutputInformation[] outputInformation, InputInformation[] inputInformation,
			TxStatistics transmitterStats, long statsMark)
		{
			if (statsMark == lastStatisticMark)
			{
				// No need to update outputs/inputs statistics, the received message if for a previous state
				return;
			}
			lastStatisticMark = statsMark;

			// We need to modify the fields from the main thread
			var droppableOutputPortIndex = OutputsStatistics.Select(i => i.DisplayPortIndex).Distinct().ToList();
			var droppableInputPortIndex = InputsStatistics.Select(i => i.DisplayPortIndex).Distinct().ToList();

			if (transmitterStats?.OutputsStatisticsByRegion != null)
			{
				foreach (var stat in transmitterStats.OutputsStatisticsByRegion)
				{
					if (droppableOutputPortIndex.Contains((int)stat.Key.OutputIndex) == true)
					{
						// Only the first entry for a port is matched, because TX entries are
						// created with region 0, so each port holds at most one entry.
						var idxStat = OutputsStatistics.FirstOrDefault(i => i.DisplayPortIndex == stat.Key.OutputIndex);
						if (idxStat != null)
						{
							idxStat.Update(stat.Value.Statistics, stat.Value.IsMasterStream, null);
							// Remove deletes a single occurrence. Distinct above keeps this from
							// leaving a duplicate port marked for dropping.
							droppableOutputPortIndex.Remove((int)stat.Key.OutputIndex);
						}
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
							maximumElementForAverage, maximumElementForAverage,
							stat.Key.OutputIndex, 0, false,
							outputName, stat.Value.Statistics, null));
					}
				}
			}

			if (transmitterStats?.InputsStatisticsByPortIndex != null)
			{
				foreach (var stat in transmitterStats.InputsStatisticsByPortIndex)
				{
					if (droppableInputPortIndex.Contains(stat.Key) == true)
					{
						var idxStat = InputsStatistics.FirstOrDefault(i => i.DisplayPortIndex == stat.Key);
						if (idxStat != null)
						{
							idxStat.Update(stat.Value);
							droppableInputPortIndex.Remove(stat.Key);
						}
					}
					else if (inputInformation != null)
					{
						string inputName;
						if (!inputNamesByPortIndex.TryGetValue(stat.Key, out inputName))
						{
							inputName = string.Format(StringProvider.LoadString("InputStatisticsViewModel_InputFormat"),
								stat.Key + 1);
						}

						var inputStats = new InputStatisticsViewModel(inputInformation[stat.Key].AVSupport,
							maximumElementForAverage, stat.Key, inputName, stat.Value);
						int inputStatsScore = ComputeStatsPositionScore(inputStats);

						// We didn't know that input stream existed or we had lost it for some reasons
						int newIdx = InputsStatistics.Count; // Insert at the end
						// The entry goes before the first entry whose score is greater or equal,
						// which keeps the list ordered by score.
						for (int i = 0; i < InputsStatistics.Count; ++i)
						{
							if (inputStatsScore <= ComputeStatsPositionScore(InputsStatistics[i]))
							{
								newIdx = i; // We found the right position
								break;
							}
						}
						InputsStatistics.Insert(newIdx, inputStats);
					}
				}
			}

			// Drop all non-existing stat entries
			foreach (var displayPortIndex in droppableOutputPortIndex)
			{
				var idxStat = OutputsStatistics.FirstOrDefault(i => i.DisplayPortIndex == displayPortIndex);
				if (idxStat != null)
				{
					OutputsStatistics.Remove(idxStat);
				}
			}
			foreach (var displayPortIndex in droppableInputPortIndex)
			{
				var idxStat = InputsStatistics.FirstOrDefault(i => i.DisplayPortIndex == displayPortIndex);
				if (idxStat != null)
				{
					InputsStatistics.Remove(idxStat);
				}
			}
		}

		public void CleanUp()
		{
			InputsStatistics?.Clear();
			OutputsStatistics?.Clear();
		}

		public int ComputeStatsPositionScore(InputStatisticsViewModel input)
		{
			// We (try) to sort inputs first by display port then by nature
			return input.DisplayPortIndex + (input.AVCombination.HasFlag(AVCombination.Video) ? 0 : 100);
		}
	}
}
