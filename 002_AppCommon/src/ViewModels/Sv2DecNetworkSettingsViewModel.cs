using System.ComponentModel;
using KVMClient;
using QUALETRO.Types;
using QUALETRO.Types.Decoder;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// The network page of an SV2 decoder: its Ethernet interface. Loads it from the unit, tells
    /// whether it differs from a unit's settings, and works out whether applying it moves the unit
    /// to another IPv4 address.
    /// </summary>
    public class Sv2DecNetworkSettingsViewModel : ObservableObject
    {
        private readonly ISv2DecoderSettingsViewModel parentSettingsViewModel;
        private bool changeIPConfigRebootNeeded;

        public Sv2DecNetworkSettingsViewModel(ISv2DecoderSettingsViewModel parentSettingsViewModel)
        {
            this.parentSettingsViewModel = parentSettingsViewModel;
            EthernetInterface1 = new Sv2EthernetInterfaceViewModel();
            EthernetInterface1.PropertyChanged += EthernetInterface_PropertyChanged;
        }

        public ISv2DecoderSettingsViewModel ParentSettingsViewModel => parentSettingsViewModel;

        public Sv2EthernetInterfaceViewModel EthernetInterface1 { get; private set; }

        /// <summary>
        /// Set while an IP configuration change is pending, which the unit applies by restarting
        /// its network.
        /// </summary>
        public bool ChangeIPConfigRebootNeeded
        {
            get { return changeIPConfigRebootNeeded; }
            set
            {
                if (changeIPConfigRebootNeeded != value)
                {
                    changeIPConfigRebootNeeded = value;
                    SignalPropertyChanged(nameof(ChangeIPConfigRebootNeeded));
                }
            }
        }

        public virtual void Synchronize(UnitSnapshot snapshot)
        {
            EthernetInterface ethernetInterface = (snapshot?.Context as Context)?.Settings?.EthernetInterface;
            if (ethernetInterface != null)
            {
                EthernetInterface1.Synchronize(ethernetInterface);
            }
        }

        public virtual bool IsNetworkSettingsDirty(Settings settings)
        {
            return EthernetInterface1.AreSettingsDirty(settings?.EthernetInterface);
        }

        public virtual void CopyToNetworkSettings(Settings settings)
        {
            EthernetInterface1.SetSettingsWithViewModel(settings?.EthernetInterface);
        }

        /// <summary>
        /// Returns the invalid state, which is the interface's.
        /// </summary>
        public bool UpdateHasInvalidSettings()
        {
            return EthernetInterface1.HasInvalidSettings;
        }

        /// <summary>
        /// True when applying the edited interface moves the unit to another IPv4 address.
        /// ipAddress is the new static address, or empty when the unit goes to DHCP and its new
        /// address is not known in advance.
        /// </summary>
        public bool CanIPAddressChange(Sv2EthernetInterfaceViewModel editedInterface, EthernetInterface currentInterface, out string ipAddress)
        {
            ipAddress = string.Empty;
            if (editedInterface == null || currentInterface == null)
            {
                return false;
            }

            bool currentlyStatic = currentInterface.IPv4Mode == IPv4Mode.Static;

            if (editedInterface.IPv4UseStaticIp)
            {
                if (!currentlyStatic || editedInterface.Ipv4Address != currentInterface.Ipv4Address)
                {
                    ipAddress = editedInterface.Ipv4Address;
                    return true;
                }

                return false;
            }

            // From static to DHCP the unit gets an address that is not known here.
            return currentlyStatic;
        }

        /// <summary>
        /// Tells the view that the unit's network settings were changed from elsewhere.
        /// </summary>
        public void SignalExternalChange()
        {
            SignalPropertyChanged(nameof(EthernetInterface1));
        }

        public void Reset()
        {
            EthernetInterface1.Reset();
            ChangeIPConfigRebootNeeded = false;
        }

        private void EthernetInterface_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SignalPropertyChanged(nameof(EthernetInterface1) + "." + e.PropertyName);
        }
    }
}
