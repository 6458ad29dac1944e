using System.Collections.ObjectModel;
using System.Linq;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The recording destinations known for one encoder, shared by all its recorders: network
    /// shared folders and the storage devices attached to the unit. It also holds the unit's two
    /// Ethernet interfaces, so a recorder can check that a network folder's address is reachable.
    /// </summary>
    public class Sv2RecorderDestinationsViewModel : ObservableObject
    {
        private readonly ObservableCollection<Sv2RecorderDestinationViewModel> destinations = new ObservableCollection<Sv2RecorderDestinationViewModel>();
        private EthernetInterface ethernetInterface1;
        private EthernetInterface ethernetInterface2;
        private Sv2PipelineViewModel pipeline;

        public ObservableCollection<Sv2RecorderDestinationViewModel> Destinations
        {
            get { return destinations; }
        }

        /// <summary>
        /// The pipeline whose recorders use these destinations.
        /// </summary>
        public Sv2PipelineViewModel Pipeline
        {
            get { return pipeline; }
            set
            {
                if (pipeline != value)
                {
                    pipeline = value;
                    SignalPropertyChanged(nameof(Pipeline));
                }
            }
        }

        public EthernetInterface EthernetInterface1
        {
            get { return ethernetInterface1; }
            set
            {
                if (ethernetInterface1 != value)
                {
                    ethernetInterface1 = value;
                    SignalPropertyChanged(nameof(EthernetInterface1));
                }
            }
        }

        public EthernetInterface EthernetInterface2
        {
            get { return ethernetInterface2; }
            set
            {
                if (ethernetInterface2 != value)
                {
                    ethernetInterface2 = value;
                    SignalPropertyChanged(nameof(EthernetInterface2));
                }
            }
        }

        /// <summary>
        /// Returns the destination with this path, adding it when it is not known yet. A path that
        /// starts with two slashes (either kind) is a network shared folder; any other path is a
        /// storage device of the unit. An existing destination that was marked for deletion is kept
        /// marked unless the user is the one adding it again.
        /// </summary>
        public Sv2RecorderDestinationViewModel AddRecordingDestination(string path, bool addedByUser)
        {
            string normalizedPath = Normalize(path);
            Sv2RecorderDestinationViewModel destination = destinations.FirstOrDefault(d => Normalize(d.Id) == normalizedPath);

            if (destination == null)
            {
                bool isNetwork = normalizedPath.StartsWith("//");
                destination = new Sv2RecorderDestinationViewModel(path,
                                                                  isNetwork ? StorageType.Network : StorageType.Local,
                                                                  path);
                destinations.Add(destination);
            }
            else if (addedByUser)
            {
                destination.WillBeDeleted = false;
            }

            return destination;
        }

        /// <summary>
        /// Drops the destinations that were marked for deletion, once the change reached the unit.
        /// </summary>
        public void RemoveDeletedDestinations()
        {
            foreach (Sv2RecorderDestinationViewModel destination in destinations.Where(d => d.WillBeDeleted).ToList())
            {
                destinations.Remove(destination);
            }
        }

        private static string Normalize(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').TrimEnd(NetworkCredentialsInfo.TrimmableChars);
        }
    }
}
