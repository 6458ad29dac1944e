using System.Collections.ObjectModel;
using System.Linq;
using AppCommon.ViewModels.Extensions;
using KVMClient;
using QUALETRO.Types.Decoder;
using QUALETRO.Types.Decoder.ContextDetails;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The media files stored in a decoder's internal memory, with the transfers that upload files
    /// to it and download files from it. Both transfers follow the unit of the latest snapshot.
    /// </summary>
    public class Sv2DecLocalStorageViewModel : ObservableObject
    {
        private readonly Sv2DecoderSettingsViewModel parentSettingsViewModel;

        public Sv2DecLocalStorageViewModel(Sv2DecoderSettingsViewModel parentSettingsViewModel)
        {
            this.parentSettingsViewModel = parentSettingsViewModel;
        }

        public Sv2DecoderSettingsViewModel ParentSettingsViewModel => parentSettingsViewModel;

        /// <summary>
        /// The files in the unit's internal memory.
        /// </summary>
        public ObservableCollection<DiscoveredStreamInformation> Files { get; } = new ObservableCollection<DiscoveredStreamInformation>();

        public LocalFileUploadViewModel UploadViewModel { get; } = new LocalFileUploadViewModel();

        public LocalFileDownloadViewModel DownloadViewModel { get; } = new LocalFileDownloadViewModel();

        /// <summary>
        /// Points both transfers at the unit and rebuilds the file list from the streams it
        /// reports when they changed; a snapshot without decoder context leaves everything unchanged.
        /// </summary>
        public void UpdateUnitSnapshot(UnitSnapshot snapshot)
        {
            if (!(snapshot?.Context is Context context))
            {
                return;
            }

            UploadViewModel.Uuid = snapshot.Uuid;
            UploadViewModel.CurrentUri = snapshot.UnitUri;
            DownloadViewModel.Uuid = snapshot.Uuid;
            DownloadViewModel.CurrentUri = snapshot.UnitUri;

            var files = context.Info?.StreamsInformation?.DiscoveredStreamInformationList?
                .Where(s => s?.Uri != null && s.Uri.ToSv2DecStreamType() == Sv2DecodingViewModel.AStreamType.AStreamTypeMemory)
                .ToList();

            // Rebuilt only when the unit lists other files, so the files picked on the page stay
            // selected across the unit's other updates.
            if (files != null && files.Select(f => f.Uri).SequenceEqual(Files.Select(f => f.Uri)))
            {
                return;
            }

            Files.Clear();
            if (files != null)
            {
                foreach (DiscoveredStreamInformation file in files)
                {
                    Files.Add(file);
                }
            }
        }
    }
}
