using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Extio3.Types;
using KVMClient;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// View model of a transmitter's streaming page: routing scheme, encryption, encoding quality,
    /// congestion control and the multicast address of each output stream (IPv4 and IPv6).
    /// </summary>
    public class StreamingSettingsViewModel : ObservableObject
    {
        #region Fields

        private RoutingScheme routingScheme;
        private bool isStreamEncrypted;
        private EncodingQualityLevel encodingQuality;
        private NetworkCongestionControlLevel networkCongestionControl;
        private bool isIPv6Available;
        private bool internalUpdate;
        private bool isActive;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a streaming setting is changed by the user.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the multicast address of each IPv4 output stream, in output order.
        /// </summary>
        public ObservableCollection<MulticastAddressInformationViewModel> MulticastAddresses { get; } =
            new ObservableCollection<MulticastAddressInformationViewModel>();

        /// <summary>
        /// Gets the multicast address of each IPv6 output stream, in output order.
        /// </summary>
        public ObservableCollection<MulticastAddressInformationViewModel> MulticastAddressesIPv6 { get; } =
            new ObservableCollection<MulticastAddressInformationViewModel>();

        /// <summary>
        /// Gets or sets how the streams are routed (multicast or unicast).
        /// </summary>
        public RoutingScheme RoutingScheme
        {
            get => routingScheme;
            set => Set(ref routingScheme, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the streams are encrypted.
        /// </summary>
        public bool IsStreamEncrypted
        {
            get => isStreamEncrypted;
            set => Set(ref isStreamEncrypted, value);
        }

        /// <summary>
        /// Gets or sets the encoding quality.
        /// </summary>
        public EncodingQualityLevel EncodingQuality
        {
            get => encodingQuality;
            set => Set(ref encodingQuality, value);
        }

        /// <summary>
        /// Gets or sets the network congestion control level.
        /// </summary>
        public NetworkCongestionControlLevel NetworkCongestionControl
        {
            get => networkCongestionControl;
            set => Set(ref networkCongestionControl, value);
        }

        /// <summary>
        /// Gets a value indicating whether the unit uses IPv6, so that the IPv6 streams exist.
        /// </summary>
        public bool IsIPv6Available
        {
            get => isIPv6Available;
            private set
            {
                if (isIPv6Available != value)
                {
                    isIPv6Available = value;
                    SignalPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a multicast address is invalid or used twice.
        /// </summary>
        public bool HasInvalidSettings =>
            MulticastAddresses.Any(a => a.InvalidProperties != MulticastAddressInformationViewModel.InvalidProperty.None) ||
            (IsIPv6Available && MulticastAddressesIPv6.Any(a => a.InvalidProperties != MulticastAddressInformationViewModel.InvalidProperty.None));

        #endregion

        #region Methods

        /// <summary>
        /// Activates the view model for a transmitter.
        /// </summary>
        /// <param name="initialSnapshot">First snapshot of the unit.</param>
        public void ActivateViewModel(UnitSnapshot initialSnapshot)
        {
            if (!isActive)
            {
                MulticastAddressInformationViewModel.SettingsChanged += MulticastAddressChanged;
                isActive = true;
            }

            IsIPv6Available = GetIsIPv6Available(initialSnapshot);
        }

        /// <summary>
        /// Deactivates the view model.
        /// </summary>
        public void DeactivateViewModel()
        {
            if (isActive)
            {
                MulticastAddressInformationViewModel.SettingsChanged -= MulticastAddressChanged;
                isActive = false;
            }
        }

        /// <summary>
        /// Loads the view model from a snapshot.
        /// </summary>
        /// <param name="snapshot">Most recent snapshot.</param>
        public void Synchronize(UnitSnapshot snapshot)
        {
            TxSettings settings = snapshot?.Context?.TxSettings;
            if (settings == null)
            {
                return;
            }

            SetSettings(settings.MulticastAddresses,
                        settings.MulticastAddressesIPv6,
                        settings.RoutingScheme,
                        settings.IsStreamEncrypted,
                        settings.EncodingQuality,
                        settings.NetworkCongestionControl,
                        true,
                        true);
            IsIPv6Available = GetIsIPv6Available(snapshot);
        }

        /// <summary>
        /// Loads streaming settings into the view model.
        /// </summary>
        /// <param name="multicastAddresses">IPv4 multicast address per output; null keeps the list.</param>
        /// <param name="multicastAddressesIPv6">IPv6 multicast address per output; null keeps the list.</param>
        /// <param name="scheme">Routing scheme.</param>
        /// <param name="streamEncrypted">Whether the streams are encrypted.</param>
        /// <param name="quality">Encoding quality.</param>
        /// <param name="congestionControl">Network congestion control level.</param>
        /// <param name="updateMulticastAddresses">true to replace the address lists even with empty ones.</param>
        /// <param name="isSynchronization">true when loading the unit's own values (no change is
        /// signalled); false for imported values, which count as user changes.</param>
        public void SetSettings(IList<string> multicastAddresses,
                                IList<string> multicastAddressesIPv6,
                                RoutingScheme scheme,
                                bool streamEncrypted,
                                EncodingQualityLevel quality,
                                NetworkCongestionControlLevel congestionControl,
                                bool updateMulticastAddresses,
                                bool isSynchronization)
        {
            bool previous = internalUpdate;
            internalUpdate = isSynchronization;
            try
            {
                RoutingScheme = scheme;
                IsStreamEncrypted = streamEncrypted;
                EncodingQuality = quality;
                NetworkCongestionControl = congestionControl;

                if (multicastAddresses != null || updateMulticastAddresses)
                {
                    Fill(MulticastAddresses, multicastAddresses, false);
                }

                if (multicastAddressesIPv6 != null || updateMulticastAddresses)
                {
                    Fill(MulticastAddressesIPv6, multicastAddressesIPv6, true);
                }
            }
            finally
            {
                internalUpdate = previous;
            }

            ValidateAddresses();
        }

        /// <summary>
        /// Writes the view model's values into transmitter settings to send.
        /// </summary>
        /// <param name="settings">Settings to fill; nothing is done when null.</param>
        /// <param name="updateMulticastAddresses">true to write the IPv4 multicast addresses too (one unit's own addresses).</param>
        /// <param name="updateMulticastAddressesIPv6">true to write the IPv6 multicast addresses too, when the unit uses IPv6.</param>
        public void SetSettingsWithViewModel(TxSettings settings, bool updateMulticastAddresses, bool updateMulticastAddressesIPv6)
        {
            if (settings == null)
            {
                return;
            }

            settings.RoutingScheme = RoutingScheme;
            settings.IsStreamEncrypted = IsStreamEncrypted;
            settings.EncodingQuality = EncodingQuality;
            settings.NetworkCongestionControl = NetworkCongestionControl;
            if (updateMulticastAddresses)
            {
                settings.MulticastAddresses = MulticastAddresses.Select(a => a.MulticastAddress).ToList();
            }
            if (updateMulticastAddressesIPv6 && IsIPv6Available)
            {
                settings.MulticastAddressesIPv6 = MulticastAddressesIPv6.Select(a => a.MulticastAddress).ToList();
            }
        }

        /// <summary>
        /// Tells whether the view model differs from the transmitter's streaming settings.
        /// </summary>
        /// <param name="snapshot">Snapshot to compare with.</param>
        /// <returns>true when a value differs.</returns>
        public bool AreSettingsDirty(UnitSnapshot snapshot)
        {
            TxSettings settings = snapshot?.Context?.TxSettings;
            if (settings == null)
            {
                return false;
            }

            return RoutingScheme != settings.RoutingScheme ||
                   IsStreamEncrypted != settings.IsStreamEncrypted ||
                   EncodingQuality != settings.EncodingQuality ||
                   NetworkCongestionControl != settings.NetworkCongestionControl ||
                   !MulticastAddresses.Select(a => a.MulticastAddress).SequenceEqual(settings.MulticastAddresses ?? new List<string>()) ||
                   (IsIPv6Available &&
                    !MulticastAddressesIPv6.Select(a => a.MulticastAddress).SequenceEqual(settings.MulticastAddressesIPv6 ?? new List<string>()));
        }

        /// <summary>
        /// Empties the view model.
        /// </summary>
        public void Reset()
        {
            internalUpdate = true;
            RoutingScheme = default(RoutingScheme);
            IsStreamEncrypted = false;
            EncodingQuality = default(EncodingQualityLevel);
            NetworkCongestionControl = default(NetworkCongestionControlLevel);
            MulticastAddresses.Clear();
            MulticastAddressesIPv6.Clear();
            IsIPv6Available = false;
            internalUpdate = false;
        }

        private static bool GetIsIPv6Available(UnitSnapshot snapshot)
        {
            CommonSettings settings = snapshot?.Context?.CommonSettings;
            return (snapshot?.IsReachedViaIPv6 ?? false) ||
                   !string.IsNullOrEmpty(settings?.EthernetInterface?.Ipv6Address) ||
                   !string.IsNullOrEmpty(settings?.FirstEthernetInterface?.Ipv6Address);
        }

        private void Fill(ObservableCollection<MulticastAddressInformationViewModel> target, IList<string> addresses, bool isIPv6)
        {
            target.Clear();
            if (addresses == null)
            {
                return;
            }

            for (int i = 0; i < addresses.Count; i++)
            {
                target.Add(new MulticastAddressInformationViewModel($"Output {i + 1}", addresses[i] ?? string.Empty, RoutingScheme, false, isIPv6));
            }
        }

        private void ValidateAddresses()
        {
            foreach (var list in new[] { MulticastAddresses, MulticastAddressesIPv6 })
            {
                foreach (var address in list)
                {
                    address.MarkAsDuplicatedMulticastAddress(
                        !string.IsNullOrEmpty(address.MulticastAddress) &&
                        list.Count(a => a.MulticastAddress == address.MulticastAddress) > 1);
                }
            }

            SignalPropertyChanged(nameof(HasInvalidSettings));
        }

        private void MulticastAddressChanged(object sender, EventArgs e)
        {
            if (sender is MulticastAddressInformationViewModel address &&
                (MulticastAddresses.Contains(address) || MulticastAddressesIPv6.Contains(address)))
            {
                ValidateAddresses();
                if (!internalUpdate)
                {
                    SettingsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (!SetField(ref field, value, propertyName))
            {
                return;
            }

            if (!internalUpdate)
            {
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
