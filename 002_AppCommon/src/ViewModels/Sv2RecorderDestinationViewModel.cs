using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// One place a recorder can write to: a network shared folder or a storage device attached to
    /// the unit. Id is the recording path as stored in the recorder settings.
    /// </summary>
    public class Sv2RecorderDestinationViewModel : ObservableObject
    {
        private string displayName;
        private bool willBeDeleted;

        public Sv2RecorderDestinationViewModel(string id, StorageType type, string displayName)
        {
            Id = id;
            Type = type;
            this.displayName = displayName;
        }

        /// <summary>
        /// The recording path; for a network folder it is the shared folder path.
        /// </summary>
        public string Id { get; private set; }

        public StorageType Type { get; private set; }

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    SignalPropertyChanged(nameof(DisplayName));
                }
            }
        }

        /// <summary>
        /// Set when the user removed the destination (or its credentials); it is then no longer
        /// offered to recorders, and dropped at the next apply.
        /// </summary>
        public bool WillBeDeleted
        {
            get { return willBeDeleted; }
            set
            {
                if (willBeDeleted != value)
                {
                    willBeDeleted = value;
                    SignalPropertyChanged(nameof(WillBeDeleted));
                }
            }
        }

        public override string ToString()
        {
            return DisplayName ?? Id;
        }
    }
}
