using Extio3.Types;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// Handles the statistics of one input port of a unit.
	/// </summary>
	public class InputStatisticsViewModel : ObservableObject
	{
		public InputStatisticsViewModel(AVCombination avCombination, int maximumElementForAverage,
			int displayPortIndex, string name, VideoInputStatistics newStatistics)
		{
			AVCombination = avCombination;
			DisplayPortIndex = displayPortIndex;
			Name = name;
			VideoStatistics = new VideoInputStatisticsViewModel(avCombination, maximumElementForAverage, newStatistics);
		}

		/// <summary>
		/// Gets what the input carries (audio, video or both).
		/// </summary>
		public AVCombination AVCombination { get; }

		/// <summary>
		/// Gets the zero-based port index of the input.
		/// </summary>
		public int DisplayPortIndex { get; }

		/// <summary>
		/// Gets the name shown for the input.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the video statistics (frame rate and bit rate averages) of the input.
		/// </summary>
		public VideoInputStatisticsViewModel VideoStatistics { get; }

		/// <summary>
		/// Takes a new sample of the input statistics.
		/// </summary>
		public void Update(VideoInputStatistics newStatistics)
		{
			VideoStatistics.Update(newStatistics);
		}
	}
}
