using Extio3.Types;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// Handles the statistics of one stream shown on an output port (a port can show several
	/// streams, one per region).
	/// </summary>
	public class OutputStatisticsViewModel : ObservableObject
	{
		public OutputStatisticsViewModel(AVCombination avCombination, int maximumElementForAverage,
			int maximumElementForLatencyAverage, uint displayPortIndex, uint streamIndex, bool isMasterStream,
			string name, VideoInputStatistics newStatistics, ulong? latency)
		{
			AVCombination = avCombination;
			DisplayPortIndex = (int)displayPortIndex;
			StreamIndex = (int)streamIndex;
			Name = name;
			this.maximumElementForLatencyAverage = maximumElementForLatencyAverage > 0 ? maximumElementForLatencyAverage : 1;
			latencyArray = new ulong?[this.maximumElementForLatencyAverage];
			VideoStatistics = new VideoInputStatisticsViewModel(avCombination, maximumElementForAverage, newStatistics);

			IsMasterStream = isMasterStream;
			UpdateLatency(latency);
		}

		readonly int maximumElementForLatencyAverage;
		readonly ulong?[] latencyArray;
		int latencyCounter = 0;
		bool isMasterStream;
		double latency = double.NaN;

		/// <summary>
		/// Gets what the output carries (audio, video or both).
		/// </summary>
		public AVCombination AVCombination { get; }

		/// <summary>
		/// Gets the zero-based port index of the output.
		/// </summary>
		public int DisplayPortIndex { get; }

		/// <summary>
		/// Gets the index of the stream (region) on the output.
		/// </summary>
		public int StreamIndex { get; }

		/// <summary>
		/// Gets the name shown for the output.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the video statistics (frame rate and bit rate averages) of the stream.
		/// </summary>
		public VideoInputStatisticsViewModel VideoStatistics { get; }

		/// <summary>
		/// Gets whether the stream is the master stream of the output.
		/// </summary>
		public bool IsMasterStream
		{
			get { return isMasterStream; }

			private set
			{
				if (value != isMasterStream)
				{
					isMasterStream = value;
					SignalPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets the average latency of the output, NaN while no latency was reported.
		/// </summary>
		public double Latency
		{
			get { return latency; }

			private set
			{
				if (!value.Equals(latency))
				{
					latency = value;
					SignalPropertyChanged();
					SignalPropertyChanged(nameof(IsLatencyAvailable));
				}
			}
		}

		/// <summary>
		/// Gets whether a latency was reported.
		/// </summary>
		public bool IsLatencyAvailable
		{
			get { return !double.IsNaN(latency); }
		}

		/// <summary>
		/// Takes a new sample of the stream statistics.
		/// </summary>
		public void Update(VideoInputStatistics newStatistics, bool isMasterStream, ulong? latency)
		{
			VideoStatistics.Update(newStatistics);
			IsMasterStream = isMasterStream;
			UpdateLatency(latency);
		}

		/// <summary>
		/// The latency is averaged over the last samples, like the frame rate; a missing latency
		/// clears the samples.
		/// </summary>
		void UpdateLatency(ulong? newLatency)
		{
			if (!newLatency.HasValue)
			{
				System.Array.Clear(latencyArray, 0, maximumElementForLatencyAverage);
				latencyCounter = 0;
				Latency = double.NaN;
				return;
			}

			latencyArray[latencyCounter] = newLatency.Value;
			latencyCounter = (latencyCounter + 1) % maximumElementForLatencyAverage;

			double sum = 0.0;
			int count = 0;
			foreach (var sample in latencyArray)
			{
				if (sample.HasValue)
				{
					sum += sample.Value;
					++count;
				}
			}

			Latency = count > 0 ? sum / count : double.NaN;
		}
	}
}
