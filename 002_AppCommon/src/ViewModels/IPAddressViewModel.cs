using KVMClient;
using SV2Client;
using System;
using System.ComponentModel;
using System.Linq;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Joins four field view models into one address, writing each accepted byte straight into the
    /// IPV4Address instance it was given.
    /// </summary>
    public class IPAddressViewModel : ObservableObject
    {
        private bool isValid;
        private IPV4Address address;
        private bool isAddressEmpty = true;

        //enumerates the IP address octets as an indexed array. This makes it
        //easy to clear the octet fields in bulk if necessary.
        private IPAddressOctetViewModel[] octetViewModels = new IPAddressOctetViewModel[4];

        public IPAddressViewModel(IPV4Address address)
        {
            // The same instance is stored and later changed in place, so whoever passed it in sees
            // each edit.
            this.address = address;

            byte[] octets = new byte[] { address.OctetA, address.OctetB, address.OctetC, address.OctetD };

            //the first octet is only valid within the 1..255 range.
            octetViewModels[0] = new IPAddressOctetViewModel(octets[0], FirstOctetValidator);
            // Subscribing after construction means the initial validation raises no events here;
            // IsValid and IsAddressEmpty are set from the fields once all four exist.
            octetViewModels[0].PropertyChanged += OctetPropertyChangedHandler;

            for (int index = 1; index < octetViewModels.Length; index++)
            {
                octetViewModels[index] = new IPAddressOctetViewModel(octets[index]);
                octetViewModels[index].PropertyChanged += OctetPropertyChangedHandler;
            }

            IsValid = octetViewModels.All(u => u.IsValid);
            UpdateIsAddressEmpty();
        }

        public bool IsAddressEmpty
        {
            get { return isAddressEmpty; }

            set
            {
                if (isAddressEmpty != value)
                {
                    isAddressEmpty = value;
                    SignalPropertyChanged("IsAddressEmpty");
                }
            }
        }

        public bool IsValid
        {
            get { return isValid; }

            private set
            {
                if (value != isValid)
                {
                    isValid = value;
                    SignalPropertyChanged("IsValid");
                }
            }
        }

        public IPAddressOctetViewModel OctetAViewModel
        {
            get { return octetViewModels[0]; }
        }

        public IPAddressOctetViewModel OctetBViewModel
        {
            get { return octetViewModels[1]; }
        }

        public IPAddressOctetViewModel OctetCViewModel
        {
            get { return octetViewModels[2]; }
        }

        public IPAddressOctetViewModel OctetDViewModel
        {
            get { return octetViewModels[3]; }
        }

        public IPV4Address IPAddress
        {
            get { return address; }
        }

        public void ClearOctetStrings()
        {
            foreach (IPAddressOctetViewModel octetViewModel in octetViewModels)
            {
                octetViewModel.Value = string.Empty;
            }
        }

        private void OctetPropertyChangedHandler(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid")
            {
                // Recomputed from all four fields because one field's change cannot tell whether
                // the others are valid.
                IsValid = octetViewModels.All(u => u.IsValid);
            }
            else if (e.PropertyName == "Octet")
            {
                // Fields are told apart by reference to decide which byte of the address to
                // update.
                if (sender == octetViewModels[0])
                {
                    address.OctetA = octetViewModels[0].Octet;
                    SignalPropertyChanged("IPAddress");
                }
                else if (sender == octetViewModels[1])
                {
                    address.OctetB = octetViewModels[1].Octet;
                    SignalPropertyChanged("IPAddress");
                }
                else if (sender == octetViewModels[2])
                {
                    address.OctetC = octetViewModels[2].Octet;
                    SignalPropertyChanged("IPAddress");
                }
                else if (sender == octetViewModels[3])
                {
                    address.OctetD = octetViewModels[3].Octet;
                    SignalPropertyChanged("IPAddress");
                }
            }
            else if (e.PropertyName == "Value")
            {
                // Only "Value" changes can alter emptiness, since the flag depends on the text and
                // not on the byte.
                UpdateIsAddressEmpty();
            }
        }

        /// <summary>
        /// Updates whether all fields of the IPAddress the user entered are
        /// empty. This is necessary because the IPAddress control can be left
        /// empty until such time that it is used (e.g. for the target address
        /// when creating or editing a garvevik target).
        /// </summary>
        private void UpdateIsAddressEmpty()
        {
            IsAddressEmpty = string.IsNullOrWhiteSpace(OctetAViewModel.Value)
                             && string.IsNullOrWhiteSpace(OctetBViewModel.Value)
                             && string.IsNullOrWhiteSpace(OctetCViewModel.Value)
                             && string.IsNullOrWhiteSpace(OctetDViewModel.Value);
        }

        /// <summary>
        /// Validates the specified octet/validation result pair.
        /// </summary>
        private void FirstOctetValidator(IPAddressOctetViewModel sender, int octet, out bool isValid, out string errorContent)
        {
            isValid = true;
            errorContent = string.Empty;

            // With the range check in the field, only 0 reaches this rejection on the first field.
            if (octet < 1 || octet > 255)
            {
                isValid = false;
                errorContent = StringProvider.LoadString("IPAddressOctet_OutOf1_255Range");
            }
        }
    }
}
