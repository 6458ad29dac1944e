/*
 * Edits the list of addresses and IPv4 networks that a receiver scans for transmitters, and
 * reports scan progress. Synchronize and SetSettings load the lists from receiver settings.
 * SetSettingsWithViewModel writes them back. UpdateDirtiness compares the lists with the latest
 * snapshot and raises SettingsChanged when the dirty state flips. ActivateViewModel must run
 * before edits are tracked, because it hooks both collections to UpdateDirtiness;
 * DeactivateViewModel unhooks them. The IPAddress and SubnetMaskBits inputs drive a derived
 * subnet, mask and host range, and snapshot updates feed the scan progress properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    public class ManualTransmittersDiscoveryViewModel : UnitDiscoveryViewModel
    {
        public ObservableCollection<IPV4Network> IPNetworksList { get; } = new ObservableCollection<IPV4Network>();
        
        /// <summary>
        /// Applied on activation and reset; because subnetMaskBits starts at 0, the first
        /// assignment always counts as a change and computes the mask.
        /// </summary>
        private readonly int defaultSubnetMaskBits = 24;
        /// <summary>
        /// Most recent snapshot received; the reference point that the dirty comparison is made
        /// against.
        /// </summary>
        private UnitSnapshot latestSnapshot;

        private string ipAddress = string.Empty;
        private bool isDirty;
        private bool isNetworkIPValid;
        private string subnetIPAddress = string.Empty;
        private int subnetMaskBits;
        private bool isScanInProgress;
        private bool isScanCanceled;
        private int completedCount;
        private int totalCount;
        private string lastUpdateTime = string.Empty;
        
        public ManualTransmittersDiscoveryViewModel() {}
        
        /// <summary>
        /// Raised only when IsDirty flips between true and false, and never while an internal
        /// update is in progress.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;
        
        #region Properties

        public bool IsDirty
        {
            get => isDirty;
            set
            {
                if (value != isDirty)
                {
                    isDirty = value;
                    SignalPropertyChanged(nameof(IsDirty));
                }
            }
        }
        
        public bool IsIPValid
        {
            get => isNetworkIPValid;
            private set
            {
                if (isNetworkIPValid != value)
                {
                    isNetworkIPValid = value;
                    SignalPropertyChanged(nameof(IsIPValid));
                }
            }
        }

        public string IPAddress
        {
            get => ipAddress;
            set
            {
                if (value != ipAddress)
                {
                    ipAddress = value;
                    // Validity is updated first because UpdateNetworkInfo reads IsIPValid to
                    // decide whether to compute the range or clear it.
                    UpdateIsIPValid();
                    UpdateNetworkInfo();
                    SignalPropertyChanged(nameof(IPAddress));
                }
            }
        }

        public string SubnetIPAddress
        {
            get => subnetIPAddress;
            private set
            {
                if (value != subnetIPAddress)
                {
                    subnetIPAddress = value;
                    SignalPropertyChanged(nameof(SubnetIPAddress));
                }
            }
        }

        public int SubnetMaskBits
        {
            get => subnetMaskBits;
            set
            {
                if (value != subnetMaskBits)
                {
                    subnetMaskBits = value;
                    // The mask string is refreshed before UpdateNetworkInfo so that the range is
                    // computed against the new prefix length.
                    UpdateSubnetMask();
                    UpdateNetworkInfo();
                    SignalPropertyChanged(nameof(SubnetMaskBits));
                }
            }
        }
        
        // Network scanning progress ==============================================
        
        public bool IsScanInProgress
        {
            get => isScanInProgress;
            private set
            {
                if (value != isScanInProgress)
                {
                    isScanInProgress = value;
                    SignalPropertyChanged(nameof(IsScanInProgress));
                }
            }
        }

        public bool IsScanCanceled
        {
            get => isScanCanceled;
            private set
            {
                if (value != isScanCanceled)
                {
                    isScanCanceled = value;
                    SignalPropertyChanged(nameof(IsScanCanceled));
                }
            }
        }

        public int CompletedScanAddressCount
        {
            get => completedCount;
            private set
            {
                if (value != completedCount)
                {
                    completedCount = value;
                    SignalPropertyChanged(nameof(CompletedScanAddressCount));
                }
            }
        }

        public int TotalAddressCountToScan
        {
            get => totalCount;
            private set
            {
                if (value != totalCount)
                {
                    totalCount = value;
                    SignalPropertyChanged(nameof(TotalAddressCountToScan));
                }
            }
        }

        public string LastUpdateTime
        {
            get => lastUpdateTime;
            private set
            {
                if (value != lastUpdateTime)
                {
                    lastUpdateTime = value;
                    SignalPropertyChanged(nameof(LastUpdateTime));
                }
            }
        }
        
        #endregion
        
        #region IDiscoveryViewModel Implementation

        public void Synchronize(UnitSnapshot snapshot)
        {
            // Inside the internal-update scope, collection changes do not trigger a dirty check
            // one item at a time; a single check runs after the scope closes.
            using (InitiateInternalUpdate())
            {
                latestSnapshot = snapshot;
                Context context = latestSnapshot?.Context;
                // Without receiver settings, the lists keep their current contents and only the
                // dirty flag is reset.
                if (context != null && context.RxSettings != null)
                {
                    // IPv4 and IPv6 addresses share one discrete list; AreSettingsDirty and
                    // SetSettingsWithViewModel separate them again by parsing.
                    DiscreteIPAddressList.Clear();
                    IPNetworksList.Clear();
                    if (context.RxSettings.IPV4AddressesToScan != null)
                    {
                        foreach (string ipAddress in context.RxSettings.IPV4AddressesToScan)
                        {
                            DiscreteIPAddressList.Add(ipAddress);
                        }
                    }
                    if (context.RxSettings.IPV6AddressesToScan != null)
                    {
                        foreach (string ipAddress in context.RxSettings.IPV6AddressesToScan)
                        {
                            DiscreteIPAddressList.Add(ipAddress);
                        }
                    }
                    if (context.RxSettings.IPV4NetworksToScan != null)
                    {
                        foreach (IPV4Network subnet in context.RxSettings.IPV4NetworksToScan)
                        {
                            IPNetworksList.Add(subnet);
                        }
                    }
                }
                // Forced to false inside the scope so that the following UpdateDirtiness compares
                // against a clean baseline and raises SettingsChanged only if the lists still
                // differ.
                IsDirty = false;
            }
            UpdateDirtiness();
        }

        public void Reset()
        {
            // Clears every input and progress value without raising SettingsChanged;
            // IsScanCanceled and LastUpdateTime are left untouched.
            using (InitiateInternalUpdate())
            {
                IsScanInProgress = false;
                TotalAddressCountToScan = 0;
                CompletedScanAddressCount = 0;
                DiscreteIPAddress = string.Empty;
                IPAddress = string.Empty;
                SubnetMaskBits = defaultSubnetMaskBits;
                DiscreteIPAddressList.Clear();
                IPNetworksList.Clear();
                IsDirty = false;
            }
        }

        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            // Subscribes without checking for an existing subscription, so each call needs a
            // matching DeactivateViewModel call, or every collection change will run the dirty
            // check more than once.
            DiscreteIPAddressList.CollectionChanged += OnCollectionChanged;
            IPNetworksList.CollectionChanged += OnCollectionChanged;
            latestSnapshot = initialSnapshot;
            // Setting the default here computes SubnetMask and the network fields for the current
            // IPAddress.
            SubnetMaskBits = defaultSubnetMaskBits;
        }

        public void UnitSnapshotUpdateHandler(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            // A null snapshot is ignored, so the previous snapshot and progress values remain in
            // place.
            if (snapshot == null)
            {
                return;
            }
            latestSnapshot = snapshot;
            
            IPScanInfo scanInfo = latestSnapshot?.Context?.RxInformation?.IPScanInfo;
            if (scanInfo != null)
            {
                IsScanInProgress = scanInfo.InProgress;
                IsScanCanceled = scanInfo.IsCanceled;
                TotalAddressCountToScan = scanInfo.TotalCount;
                CompletedScanAddressCount = scanInfo.CompletedCount;
                if (TotalAddressCountToScan != 0)
                {
                    // Adds UtcOffset to the UTC time to get a display time; if either part is null
                    // the sum is null, and the string shows no time.
                    DateTime? time = scanInfo.UtcTime?.DateTime + scanInfo.UtcOffset;
                    LastUpdateTime = time.ToString();
                }
                else
                {
                    // A dash shows that there is no scan to report, in place of a time.
                    LastUpdateTime = "-";
                }
            }
            else
            {
                // No scan information available: the progress display resets to idle.
                IsScanInProgress = false;
                IsScanCanceled = false;
                TotalAddressCountToScan = 0;
                CompletedScanAddressCount = 0;
                LastUpdateTime = "-";
            }
            // A new snapshot can change the settings baseline, so dirtiness is recomputed against
            // it.
            UpdateDirtiness();
        }
        
        public void DeactivateViewModel()
        {
            DiscreteIPAddressList.CollectionChanged -= OnCollectionChanged;
            IPNetworksList.CollectionChanged -= OnCollectionChanged;
        }

        public void UpdateDirtiness()
        {
            // Skipped during internal updates, and when there are no receiver settings to compare
            // against; IsDirty then keeps its last value.
            if (IsInternalUpdateInProgress || latestSnapshot?.Context?.RxSettings == null)
            {
                return;
            }
            bool previousIsDirty = IsDirty;
            IsDirty = AreSettingsDirty(latestSnapshot);
            if (IsDirty != previousIsDirty)
            {
                SignalSettingsChanged();
            }
        }

        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            bool isDirty = false;
            if (snapshot?.Context?.RxSettings?.IPV4AddressesToScan != null)
            {
                // Only list entries that parse as IPv4 take part in the IPv4 comparison, so IPv6
                // entries do not mark it dirty.
                isDirty = !snapshot.Context.RxSettings.IPV4AddressesToScan.SetEquals(
                    DiscreteIPAddressList.Where(
                        i => KVMClient.IPV4Address.TryParse(i, out int _)));
            }
            if (snapshot?.Context?.RxSettings?.IPV6AddressesToScan != null)
            {
                // Combined with |= so that a difference found in any category keeps the result
                // true.
                isDirty |= !snapshot.Context.RxSettings.IPV6AddressesToScan.SetEquals(
                    DiscreteIPAddressList.Where(
                        i => KVMClient.IPV6Address.TryParse(i, out KVMClient.IPV6Address _)));
            }
            if (snapshot?.Context?.RxSettings?.IPV4NetworksToScan != null)
            {
                isDirty |= !snapshot.Context.RxSettings.IPV4NetworksToScan.SetEquals(IPNetworksList);
            }
            return isDirty;
        }
        
        /// <summary>
        /// Writes the view-model lists into the given settings object. Discrete entries are split
        /// into IPv4 and IPv6 by parsing, and unparsable entries are dropped. Existing sets are
        /// refilled in place, so other holders of those set references see the new contents.
        /// Missing sets are created. Duplicates collapse because the targets are hash sets.
        /// </summary>
        public void SetSettingsWithViewModel(RxSettings receiverSettings)
        {
            if (receiverSettings == null)
            {
                return;
            }

            var ipv4AddressList = DiscreteIPAddressList.Where(i => KVMClient.IPV4Address.TryParse(i, out int _)).ToList();
            var ipv6AddressList = DiscreteIPAddressList.Where(i => KVMClient.IPV6Address.TryParse(i, out KVMClient.IPV6Address ipV6Address)).ToList();

            if (receiverSettings.IPV4AddressesToScan != null)
            {
                receiverSettings.IPV4AddressesToScan.Clear();
                receiverSettings.IPV4AddressesToScan.UnionWith(ipv4AddressList);
            }
            else
            {
                receiverSettings.IPV4AddressesToScan = new System.Collections.Generic.HashSet<string>(ipv4AddressList);
            }
            
            if (receiverSettings.IPV6AddressesToScan != null)
            {
                receiverSettings.IPV6AddressesToScan.Clear();
                receiverSettings.IPV6AddressesToScan.UnionWith(ipv6AddressList);
            }
            else
            {
                receiverSettings.IPV6AddressesToScan = new System.Collections.Generic.HashSet<string>(ipv6AddressList);
            }

            if (receiverSettings.IPV4NetworksToScan != null)
            {
                receiverSettings.IPV4NetworksToScan.Clear();
                receiverSettings.IPV4NetworksToScan.UnionWith(IPNetworksList);
            }
            else
            {
                receiverSettings.IPV4NetworksToScan = new System.Collections.Generic.HashSet<IPV4Network>(IPNetworksList);
            }
        }
        /// <summary>
        /// Loads the lists from the given settings outside any internal-update scope. While the
        /// view model is active, each Clear and Add therefore runs UpdateDirtiness, and
        /// SettingsChanged can fire partway through the load.
        /// </summary>
        public void SetSettings(RxSettings receiverSettings)
        {
            if (receiverSettings == null)
            {
                return;
            }
            DiscreteIPAddressList.Clear();
            IPNetworksList.Clear();
            if (receiverSettings.IPV4AddressesToScan != null)
            {
                foreach (var ipAddress in receiverSettings.IPV4AddressesToScan)
                {
                    DiscreteIPAddressList.Add(ipAddress);
                }
            }

            if (receiverSettings.IPV6AddressesToScan != null)
            {
                foreach (var ipAddress in receiverSettings.IPV6AddressesToScan)
                {
                    DiscreteIPAddressList.Add(ipAddress);
                }
            }
            if (receiverSettings.IPV4NetworksToScan != null)
            {
                foreach (var subnet in receiverSettings.IPV4NetworksToScan)
                {
                    IPNetworksList.Add(subnet);
                }
            }
        }
        #endregion

        void OnCollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateDirtiness();
        }
        
        /// <summary>
        /// Only IPv4 text counts as valid here, because network ranges are computed for IPv4 only.
        /// </summary>
        void UpdateIsIPValid()
        {
            IsIPValid = KVMClient.IPV4Address.TryParse(IPAddress, out int _);
        }

        void UpdateSubnetMask()
        {
            int prefixMask = ~KVMClient.IPV4Address.CreateHostMask(SubnetMaskBits);
            SubnetMask = KVMClient.IPV4Address.ToStringAddress(prefixMask);
        }

        private void UpdateNetworkInfo()
        {
            // Both inputs must be valid; otherwise all three derived fields are cleared rather
            // than left holding stale values.
            if (IsIPValid && IsSubnetMaskValid)
            {
                KVMClient.IPV4Address.TryParse(IPAddress, out int ipV4Int);
                int prefixMask = ~KVMClient.IPV4Address.CreateHostMask(SubnetMaskBits);
                int firstHost = (ipV4Int & prefixMask) | 1;
                int lastHost = (ipV4Int & prefixMask) | ~(prefixMask | 1);

                SubnetIPAddress = KVMClient.IPV4Address.ToStringAddress(ipV4Int & prefixMask);
                RangeFirstIPAddress = KVMClient.IPV4Address.ToStringAddress(firstHost);
                RangeLastIPAddress = KVMClient.IPV4Address.ToStringAddress(lastHost);
            }
            else
            {
                RangeFirstIPAddress = string.Empty;
                RangeLastIPAddress = string.Empty;
                SubnetIPAddress = string.Empty;
            }
        }
        
        void SignalSettingsChanged()
        {
            // A second guard, in addition to the one in UpdateDirtiness, so no caller can raise
            // the event during an internal update.
            if (IsInternalUpdateInProgress)
            {
                return;
            }
            SettingsChanged?.Invoke(this, new EventArgs());
        }
    }
}
