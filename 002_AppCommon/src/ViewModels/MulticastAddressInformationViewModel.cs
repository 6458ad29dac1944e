/*
 * Represents one input source's multicast address, routing scheme and audio-only flag, and tracks
 * which of these settings are invalid as a set of bit flags. The duplicate-address flag is set
 * from outside through MarkAsDuplicatedMulticastAddress. The bad-address flags are recomputed here
 * whenever the address or routing scheme changes. Address changes also raise a static
 * SettingsChanged event that is shared by every instance.
 */
using System;
using Extio3.Types;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    public class MulticastAddressInformationViewModel : ObservableObject
    {
        private RoutingScheme routingScheme;
        private bool audioOnly;
        private InvalidProperty invalidProperties;
        /// <summary>
        /// Fixed at construction; it selects which address family the multicast check uses and
        /// which bad-address flag is set.
        /// </summary>
        private readonly bool isIPv6;

        private string inputSourceName = string.Empty;
        private string multicastAddress = string.Empty;
        
        public MulticastAddressInformationViewModel(string inputSourceName, string multicastAddress, RoutingScheme routingScheme, bool audioOnly, bool isIPv6 = false)
        {
            // Assigned before the property setters run, because their validation reads isIPv6.
            this.isIPv6 = isIPv6;
            InputSourceName = inputSourceName;
            MulticastAddress = multicastAddress;
            RoutingScheme = routingScheme;
            AudioOnly = audioOnly;
        }
    
        #region Properties

        /// <summary>
        /// Static, so one subscription hears address changes from all instances. Raised only by
        /// MulticastAddress, including its first assignment in the constructor when the value is
        /// non-empty.
        /// </summary>
        public static event EventHandler<EventArgs> SettingsChanged;
        
        /// <summary>
        /// Bit flags, so several problems can be present at once; None means the settings are
        /// valid.
        /// </summary>
        [Flags]
        public enum InvalidProperty
        {
            None = 0,
            DuplicateMulticastAddress = 1<<0,
            BadMulticastAddressIPv4 = 1 << 1,
            BadMulticastAddressIPv6 = 1 << 2,
        };
        
        public InvalidProperty InvalidProperties
        {
            get => invalidProperties;
            private set
            {
                if (invalidProperties != value)
                {
                    invalidProperties = value;
                    SignalPropertyChanged(nameof(InvalidProperties));
                }
            }
        }
        
        public string InputSourceName
        {
            get => inputSourceName;
            private set
            {
                if (inputSourceName != value)
                {
                    inputSourceName = value;
                    SignalPropertyChanged(nameof(InputSourceName));
                }
            }
        }

        public string MulticastAddress
        {
            get => multicastAddress;
            set
            {
                if (multicastAddress != value)
                {
                    multicastAddress = value;
                    UpdateHasInvalidSettings();
                    SignalPropertyChanged(nameof(MulticastAddress));
                    // Raised after the validity flags and the property notification, so handlers
                    // already see the updated InvalidProperties.
                    SettingsChanged?.Invoke(this, new EventArgs());
                }
            }
        }
        
        public RoutingScheme RoutingScheme
        {
            get => routingScheme;
            set
            {
                if (routingScheme != value)
                {
                    routingScheme = value;
                    UpdateHasInvalidSettings();
                    SignalPropertyChanged(nameof(RoutingScheme));
                }
            }
        }
        
        public bool AudioOnly
        {
            get => audioOnly;
            set
            {
                if (audioOnly != value)
                {
                    audioOnly = value;
                    SignalPropertyChanged(nameof(AudioOnly));
                }
            }
        }
        #endregion

        #region IDuplicatedMulticastAddress
        /// <summary>
        /// Sets or clears only the duplicate bit and leaves the bad-address bits as they are; this
        /// class never sets the duplicate bit itself.
        /// </summary>
        public void MarkAsDuplicatedMulticastAddress(bool isDuplicated)
        {
            if (isDuplicated)
            {
                InvalidProperties |= InvalidProperty.DuplicateMulticastAddress;
            }
            else
            {
                InvalidProperties &= ~InvalidProperty.DuplicateMulticastAddress;
            }
        }
        #endregion

        void UpdateHasInvalidSettings()
        {
            // Keeps only the duplicate bit, which is owned by MarkAsDuplicatedMulticastAddress,
            // and rebuilds the address bits from scratch. For example,
            // Duplicate|BadMulticastAddressIPv4 becomes just Duplicate once the routing scheme is
            // no longer multicast.
            InvalidProperty invalidProperties = InvalidProperties & InvalidProperty.DuplicateMulticastAddress;
            // The address is checked only under multicast routing, so other schemes never mark it
            // as bad.
            if (RoutingScheme == RoutingScheme.Multicast)
            {
                if (!IPAddressStringHelper.IsMulticastIPAddress(MulticastAddress, isIPv6))
                {
                    invalidProperties |= isIPv6 ? InvalidProperty.BadMulticastAddressIPv6 : InvalidProperty.BadMulticastAddressIPv4;
                }
            }
            InvalidProperties = invalidProperties;
        }
    }
}
