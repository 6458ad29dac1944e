using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using KVMClient;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The pipeline of an encoder whose recorders can write to storage devices attached to the
    /// unit; <see cref="RecorderSource"/> lists those devices.
    /// </summary>
    public class Sv2PipelineLocalViewModel : Sv2PipelineViewModel
    {
        public Sv2PipelineLocalViewModel(Pipeline pipeline,
                                         Pipeline referencePipeline,
                                         IUnitInfo unitInfo,
                                         string unitAddress,
                                         DynamicSettings dynamicSettings,
                                         ConnectorIdentifiers connectorIdentifiers,
                                         ConnectorIdentifiers referenceConnectorIdentifiers,
                                         List<StreamingNetworkInterfaceViewModel> availableStreamingNetworkInterfaces,
                                         Sv2RecorderDestinationsViewModel recorderDestinationsViewModel,
                                         IUserPersistedInfoController userPersistedInfoController,
                                         DateTime currentDeviceTime,
                                         bool audioCurrentlyDisabledOnDevice,
                                         bool is4K60_422Supported)
            : base(pipeline, referencePipeline, unitInfo, unitAddress, dynamicSettings, connectorIdentifiers, referenceConnectorIdentifiers,
                   availableStreamingNetworkInterfaces, recorderDestinationsViewModel, userPersistedInfoController, currentDeviceTime,
                   audioCurrentlyDisabledOnDevice, is4K60_422Supported)
        {
            RecorderSource = new RecorderSource(unitInfo?.Uuid, unitInfo?.Uri, recorderDestinationsViewModel);
            RecorderSource.Rescan();
        }

        /// <summary>
        /// The storage devices attached to the unit.
        /// </summary>
        public RecorderSource RecorderSource { get; }
    }

    /// <summary>
    /// The storage devices attached to one encoder, as its recording destinations list them: one
    /// <see cref="DeviceSettingsUsbIdentifierViewModel"/> per local (non-network) destination.
    /// </summary>
    public class RecorderSource : ObservableObject
    {
        private readonly Sv2RecorderDestinationsViewModel destinations;

        public RecorderSource(string uuid, UnitUri uri, Sv2RecorderDestinationsViewModel destinations)
        {
            Uuid = uuid;
            Uri = uri;
            this.destinations = destinations;
        }

        public string Uuid { get; }

        public UnitUri Uri { get; }

        public ObservableCollection<DeviceSettingsUsbIdentifierViewModel> Devices { get; } = new ObservableCollection<DeviceSettingsUsbIdentifierViewModel>();

        /// <summary>
        /// Lists the devices again from the local destinations that are not marked for deletion;
        /// devices still listed keep their view model. The destination of a drive just ejected
        /// (<paramref name="ejectedPath"/>) is marked for deletion first.
        /// </summary>
        public void Rescan(string ejectedPath = null)
        {
            destinations?.Destinations.Where(d => d.Type == StorageType.Local && d.Id == ejectedPath).ToList().ForEach(d => d.WillBeDeleted = true);
            var paths = destinations?.Destinations.Where(d => d.Type == StorageType.Local && !d.WillBeDeleted)
                                                  .Select(d => d.Id)
                                                  .ToList()
                        ?? new List<string>();

            foreach (var device in Devices.Where(d => !paths.Contains(d.FileSystemFolder.Path)).ToList())
            {
                Devices.Remove(device);
            }

            foreach (var path in paths.Where(p => Devices.All(d => d.FileSystemFolder.Path != p)))
            {
                Devices.Add(new DeviceSettingsUsbIdentifierViewModel(Uuid, Uri, new RecorderFolder(path, this)));
            }

            SignalPropertyChanged(nameof(Devices));
        }
    }

    /// <summary>
    /// A folder on a storage device of a unit; <see cref="Tag"/> holds the
    /// <see cref="RecorderSource"/> that lists it.
    /// </summary>
    public class RecorderFolder
    {
        public RecorderFolder(string path, object tag)
        {
            Path = path;
            Tag = tag;
        }

        public string Path { get; }

        public object Tag { get; }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>
    /// One storage device attached to an encoder: the unit it is attached to and its folder.
    /// </summary>
    public class DeviceSettingsUsbIdentifierViewModel : ObservableObject
    {
        public DeviceSettingsUsbIdentifierViewModel(string uuid, UnitUri uri, RecorderFolder fileSystemFolder)
        {
            Uuid = uuid;
            Uri = uri;
            FileSystemFolder = fileSystemFolder;
        }

        public string Uuid { get; }

        public UnitUri Uri { get; }

        public RecorderFolder FileSystemFolder { get; }
    }
}
