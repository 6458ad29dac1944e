using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Video outputs of a receiver on which one transmitter may show video (one per white-list
    /// cell). Saved with the white list in the receiver's connection settings for the
    /// transmitter.
    /// </summary>
    public class MonitorManagementViewModel : ObservableObject
    {
        private string transmitterUuid = string.Empty;

        /// <summary>
        /// One entry per video output of the receiver.
        /// </summary>
        public ObservableCollection<VideoOutputViewModel> VideoOutputs { get; } = new ObservableCollection<VideoOutputViewModel>();

        /// <summary>
        /// Valid when the transmitter may show video on at least one output.
        /// </summary>
        public bool IsValid
        {
            get { return VideoOutputs.Count == 0 || VideoOutputs.Any(v => v.AllowVideoOutput); }
        }

        /// <summary>
        /// Whether an output differs from the receiver's settings.
        /// </summary>
        public bool IsDirty
        {
            get { return VideoOutputs.Any(v => v.IsDirty); }
        }

        /// <summary>
        /// Builds or refreshes the outputs from the receiver snapshot.
        /// </summary>
        /// <param name="rxSnapshot">Receiver snapshot.</param>
        /// <param name="txUuid">Transmitter of the white-list cell.</param>
        /// <param name="keepCurrent">Keeps the user's values (only the reference changes).</param>
        public void Synchronize(UnitSnapshot rxSnapshot, string txUuid, bool keepCurrent)
        {
            transmitterUuid = txUuid ?? string.Empty;
            Context context = rxSnapshot?.Context;
            var outputs = context?.CommonInformation?.OutputsInformation?
                .Where(o => o.AVSupport.HasFlag(AVCombination.Video))
                .OrderBy(o => o.PortIndex)
                .ToList() ?? new List<OutputInformation>();

            HashSet<int> allowedIndexes = null;
            if (context?.RxSettings?.ConnectionSettingsByTransmitters != null
                && context.RxSettings.ConnectionSettingsByTransmitters.TryGetValue(transmitterUuid, out ConnectionSettings settings))
            {
                allowedIndexes = settings?.AllowedOutputIndexes;
            }

            bool sameOutputs = outputs.Select(o => o.PortIndex).SequenceEqual(VideoOutputs.Select(v => v.OutputIndex));
            if (!sameOutputs)
            {
                foreach (var videoOutput in VideoOutputs)
                {
                    videoOutput.PropertyChanged -= VideoOutputPropertyChanged;
                }
                VideoOutputs.Clear();

                foreach (var output in outputs)
                {
                    string monitor = $"{output.Video?.MonitorManufacturer} {output.Video?.MonitorModel}".Trim();
                    string name = monitor.Length > 0 ? $"{output.PortIndex + 1} - {monitor}" : (output.PortIndex + 1).ToString();
                    var videoOutput = new VideoOutputViewModel(output.PortIndex, name, allowedIndexes?.Contains(output.PortIndex) ?? true);
                    videoOutput.PropertyChanged += VideoOutputPropertyChanged;
                    VideoOutputs.Add(videoOutput);
                }
            }
            else
            {
                foreach (var videoOutput in VideoOutputs)
                {
                    // A missing set means every output is allowed.
                    videoOutput.SetInitial(allowedIndexes?.Contains(videoOutput.OutputIndex) ?? true, keepCurrent);
                }
            }

            SignalPropertyChanged(nameof(IsValid));
            SignalPropertyChanged(nameof(IsDirty));
        }

        /// <summary>
        /// Writes the transmitter uuid and its allowed output indexes.
        /// </summary>
        public void SetSettingsWithViewModel(ref (string, HashSet<int>) monitorsSetting)
        {
            monitorsSetting.Item1 = transmitterUuid;
            monitorsSetting.Item2 = new HashSet<int>(VideoOutputs.Where(v => v.AllowVideoOutput).Select(v => v.OutputIndex));
        }

        /// <summary>
        /// Allows every output again.
        /// </summary>
        public void Reset()
        {
            foreach (var videoOutput in VideoOutputs)
            {
                videoOutput.AllowVideoOutput = true;
            }
        }

        private void VideoOutputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VideoOutputViewModel.AllowVideoOutput))
            {
                SignalPropertyChanged(nameof(IsValid));
                SignalPropertyChanged(nameof(IsDirty));
            }
        }
    }
}
