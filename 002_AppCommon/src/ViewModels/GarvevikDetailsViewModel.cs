using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Base of the details pages of encoder/decoder units of the newer family: it follows the
    /// snapshots of one unit from StartMonitoring until StopMonitoring and shows what every such
    /// unit reports (name, address, product).
    /// </summary>
    public abstract class GarvevikDetailsViewModel : ObservableObject
    {
        private string uuid = string.Empty;
        private string friendlyName = string.Empty;
        private string ipAddress = string.Empty;
        private string productName = string.Empty;

        public string Uuid
        {
            get { return uuid; }
            protected set
            {
                if (uuid != value)
                {
                    uuid = value;
                    SignalPropertyChanged(nameof(Uuid));
                }
            }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
            private set
            {
                if (friendlyName != value)
                {
                    friendlyName = value;
                    SignalPropertyChanged(nameof(FriendlyName));
                }
            }
        }

        public string IPAddress
        {
            get { return ipAddress; }
            private set
            {
                if (ipAddress != value)
                {
                    ipAddress = value;
                    SignalPropertyChanged(nameof(IPAddress));
                }
            }
        }

        public string ProductName
        {
            get { return productName; }
            private set
            {
                if (productName != value)
                {
                    productName = value;
                    SignalPropertyChanged(nameof(ProductName));
                }
            }
        }

        /// <summary>
        /// Shows the unit of the snapshot and follows its later snapshots. Returns false, and
        /// follows nothing, for a null snapshot.
        /// </summary>
        public virtual bool StartMonitoring(UnitSnapshot initialSnapshot)
        {
            if (initialSnapshot == null)
            {
                return false;
            }

            Uuid = initialSnapshot.Uuid;
            Update(initialSnapshot);
            UnitDistributionCenter.Instance.RegisterUpdate(initialSnapshot.Uuid, UnitSnapshotUpdateHandler);
            return true;
        }

        /// <summary>
        /// Stops following the unit; must be called before another unit is shown.
        /// </summary>
        public virtual void StopMonitoring()
        {
            UnitDistributionCenter.Instance.UnregisterUpdate(Uuid, UnitSnapshotUpdateHandler);
            FriendlyName = string.Empty;
            IPAddress = string.Empty;
            ProductName = string.Empty;
        }

        private void UnitSnapshotUpdateHandler(UnitSnapshot unitSnapshot, UnitSnapshotProgressType progressType)
        {
            if (unitSnapshot != null && unitSnapshot.Uuid == Uuid)
            {
                Update(unitSnapshot);
            }
        }

        private void Update(UnitSnapshot snapshot)
        {
            FriendlyName = snapshot.LastKnownFriendlyName ?? string.Empty;
            IPAddress = snapshot.Uri?.Host ?? string.Empty;
            ProductName = snapshot.ProductName ?? string.Empty;
        }
    }
}
