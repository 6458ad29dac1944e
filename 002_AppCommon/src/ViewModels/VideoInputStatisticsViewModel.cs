/*
 * Turns successive cumulative video encoder counters into a moving average of frames per second
 * and bit rate. Each Update compares the new snapshot with the previous one. When duration, frames
 * and bytes have all grown, the rates for that interval go into ring buffers of
 * maximumElementForAverage slots, and Fps and BitsPerSec become the mean of the filled slots. A
 * snapshot that does not grow clears the buffers and sets both rates to zero. Setters raise change
 * notifications only when the value differs.
 */
using Extio3.Types;
using System;

namespace AppCommon.ViewModels
{
	/// <summary>
	/// Handles video statistics for a stream.
	/// </summary>
	public class VideoInputStatisticsViewModel : ObservableObject
	{
		public VideoInputStatisticsViewModel(AVCombination avCombination,
			int maximumElementForAverage, VideoInputStatistics newStatistics)
		{
			this.avCombination = avCombination;
			this.maximumElementForAverage = maximumElementForAverage;

			// Null slots mark entries not yet filled, so during warm-up the average divides only
			// by the samples taken so far.
			fpsArray = new double?[maximumElementForAverage];
			bitsPerSecArray = new double?[maximumElementForAverage];

			// With no earlier snapshot there is nothing to diff against, so this first call only
			// records newStatistics and both rates stay 0.
			Update(newStatistics);
		}

		static readonly string[] BitPerSecondUnitsRange = new string[] { "b/s", "Kb/s", "Mb/s", "Gb/s" };

		readonly int maximumElementForAverage;
		readonly double?[] fpsArray;
		readonly double?[] bitsPerSecArray;
		readonly AVCombination avCombination;
		int arrayCounter = 0;

		double fps = 0.0;
		double bitsPerSec = 0.0;
		string humanReadableBitsPerSecUnit = BitPerSecondUnitsRange[0];
		VideoInputStatistics lastKnownStatistics = null;
		bool statisticsPresent;

		/// <summary>
		/// Gets the frames per second value.
		/// </summary>
		public double Fps
		{
			get { return fps; }

			private set
			{
				if (value != fps)
				{
					fps = value;
					SignalPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets the bits per second value.
		/// </summary>
		public double BitsPerSec
		{
			get { return bitsPerSec; }

			private set
			{
				if (value != bitsPerSec)
				{
					bitsPerSec = value;
					SignalPropertyChanged();
					SignalPropertyChanged(nameof(HumanReadableBitsPerSec));
				}
			}
		}

		/// <summary>
		/// Gets a human-readable bits per second value, e.g. 2500 kb/s instead of 2567812 b/s.
		/// </summary>
		public double HumanReadableBitsPerSec
		{
			get
			{
				double tempBitsPerSec = bitsPerSec;
				int unitIdx = 0;
				// Divides by 1024 until the value is at most 1000 or the last unit is reached,
				// e.g. 2,567,812 b/s becomes 2507.6 Kb/s, then about 2.45 Mb/s.
				while (unitIdx < BitPerSecondUnitsRange.Length - 1)
				{
					if (tempBitsPerSec <= 1000.0)
					{
						break;
					}
					++unitIdx;
					tempBitsPerSec /= 1024.0;
				}

				// The unit is set as a side effect of this getter, so it refreshes only when this
				// value is read; the BitsPerSec setter signals this property to prompt that read.
				HumanReadableBitsPerSecUnit = BitPerSecondUnitsRange[unitIdx];
				return tempBitsPerSec;
			}
		}

		/// <summary>
		/// Gets a human-readable string of the unit embedded inside of HumanReadableBitsPerSec
		/// e.g. Kb/s, Mb/s, ...
		/// </summary>
		public string HumanReadableBitsPerSecUnit
		{
			get { return humanReadableBitsPerSecUnit; }

			private set
			{
				if (value != humanReadableBitsPerSecUnit)
				{
					humanReadableBitsPerSecUnit = value;
					SignalPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets whether statistics are usable.
		/// </summary>
		public bool StatisticsPresent
		{
			get { return statisticsPresent; }

			private set
			{
				if (value != statisticsPresent)
				{
					statisticsPresent = value;
					SignalPropertyChanged();
				}
			}
		}

		public void Update(VideoInputStatistics newStatistics)
		{
			if (lastKnownStatistics != null && newStatistics != null)
			{
				// Requiring every counter to grow keeps deltaDuration positive, so the divisions
				// below cannot divide by zero.
				if (newStatistics.Duration > lastKnownStatistics.Duration
					&& newStatistics.FramesEncoded > lastKnownStatistics.FramesEncoded
					&& newStatistics.BytesEncoded > lastKnownStatistics.BytesEncoded)
				{
					var deltaDuration = newStatistics.Duration - lastKnownStatistics.Duration;
					var deltaFrames = newStatistics.FramesEncoded - lastKnownStatistics.FramesEncoded;
					var deltaBytes = newStatistics.BytesEncoded - lastKnownStatistics.BytesEncoded;
					// Converts bytes to bits.
					deltaBytes *= 8;

					int newStatIdx = arrayCounter;
					// Wraps the write position, e.g. with 5 slots it writes indices 0 to 4 and
					// then overwrites 0.
					arrayCounter = (++arrayCounter) % maximumElementForAverage;

					// Dividing Duration by 1.0E+6 yields seconds, e.g. 30 frames over a Duration
					// delta of 1,000,000 gives 30 fps.
					fpsArray[newStatIdx] = deltaFrames / (deltaDuration / 1.0E+6);
					bitsPerSecArray[newStatIdx] = deltaBytes / (deltaDuration / 1.0E+6);

					double avgFps = 0.0;
					int elementFpsCount = 0;
					double avgBitsPerSec = 0.0;
					int elementBitsPerSecCount = 0;
					for (int i = 0; i < maximumElementForAverage; ++i)
					{
						if (fpsArray[i].HasValue)
						{
							avgFps += fpsArray[i].Value;
							++elementFpsCount;
						}
						if (bitsPerSecArray[i].HasValue)
						{
							avgBitsPerSec += bitsPerSecArray[i].Value;
							++elementBitsPerSecCount;
						}
					}

					// Both counts are at least 1 here because the current slot was just filled.
					Fps = avgFps / elementFpsCount;
					BitsPerSec = avgBitsPerSec / elementBitsPerSecCount;
				}
				else
				{
					// From incrementing statistics to malformed incrementing statistics, we shouldn't
					// take into account the previous computations so we should reset the collected
					// average FPS/bitrate
					arrayCounter = 0;
					Array.Clear(fpsArray, 0, maximumElementForAverage);
					Array.Clear(bitsPerSecArray, 0, maximumElementForAverage);

					Fps = 0;
					BitsPerSec = 0;
				}
			}

			// Present only for streams flagged as Video, and only once a current or previous
			// snapshot exists.
			StatisticsPresent = avCombination.HasFlag(AVCombination.Video) == false
				? false
				: (lastKnownStatistics != null || newStatistics != null);
			// Stored even when null, in which case the next call skips the diff.
			lastKnownStatistics = newStatistics;
		}
	}
}
