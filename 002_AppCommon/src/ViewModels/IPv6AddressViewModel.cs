using System;
using System.Net;
using Utilities.Internal.Shared;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// This class provides the data which is required to populate 
    /// the IPv6 address control and validates the entered address.
    /// </summary>
    public class IPv6AddressViewModel : ObservableObject
    {
        private bool isValid;
        /// <summary>
        /// Starts out matching the empty initial address, so the empty message is shown before any
        /// input is made.
        /// </summary>
        private string errorDetails = StringProvider.LoadString("IPAddressOctet_Empty");
        private bool isAddressEmpty = true;
        private string address = string.Empty;

        /// <summary>
        /// Constructor with the AddressString as the only parameter.
        /// 16-bit compressed hexadecimal format. For instance, an IPv6 address can be written as 2001:0db8:85a3:0042:1000:8a2e:0370:7334.
        /// There are many ways to compress an IPv6 address:
        /// Discard the leading zeros within each 16-bit block. The reduced value for 2001:0db8:85a3:0042:1000:8a2e:0370:7334 would be 2001:db8:85a3:42:1000:8a2e:370:7334.
        /// Replace fields of zeros with a sequence of two colons (::). The reduced value for 2001:0db8:0000:0000:0000:1428:57ab would be 2001:db8::1428:57ab.
        /// Only a single instance of two consecutive colons ("::") is permitted in the reduced address. The address cannot be shortened to 2001::1428::57ab
        /// Minimal representation. The above two rules of abbreviation can be combined for a fully reduced format. The example address 2001:0db8:0000:0000:0000:1428:57ab can be shortened to 2001:db8::1428:57ab.
        /// When a 128-bit IPv6-address contains an embedded IPv4 address in the lower 32 bits, the format of the address is x:x:x:x:x:x:d.d.d.d, where x represents a 16-bit hexadecimal number (most-significant part of the address) and d represents a decimal byte (32-bit IPv4 number). An example of such an address is ::FFFF:129.144.52.38.
        /// </summary>
        /// <param name="address">An IPv6 address string.</param>
        public IPv6AddressViewModel(string address)
        {
            // The field is set directly and then validated, so IsValid, IsAddressEmpty and
            // ErrorDetails reflect the initial address.
            this.address = address;
            ParseAndValidateAddress();
        }


        /// <summary>
        /// Indicates that the address string is empty. 
        /// </summary>
        public bool IsAddressEmpty
        {
            get
            {
                return this.isAddressEmpty;
            }
            set
            {
                if (this.isAddressEmpty != value)
                {
                    this.isAddressEmpty = value;
                    SignalPropertyChanged("IsAddressEmpty");
                }
            }
        }

        /// <summary>
        /// Indicates that the complete IPv6 address is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return isValid;
            }

            private set
            {
                if (this.isValid != value)
                {
                    this.isValid = value;
                    SignalPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// A message indicating what is wrong with the current IPv6 address.
        /// </summary>
        public string ErrorDetails
        {
            get
            {
                return errorDetails;
            }

            private set
            {
                if (this.errorDetails != value)
                {
                    this.errorDetails = value;
                    SignalPropertyChanged("ErrorDetails");
                }
            }
        }

        /// <summary>
        /// The IPv6 address string.
        /// </summary>
        public string Address
        {
            get
            {
                return address;
            }

            set
            {
                // Assigning the same string again does nothing, so it neither re-runs validation
                // nor raises a notification.
                if (this.address != value)
                {
                    this.address = value;
                    // Validation runs before the Address notification, so handlers reacting to
                    // Address already see the updated IsValid, IsAddressEmpty and ErrorDetails.
                    ParseAndValidateAddress();
                    SignalPropertyChanged("Address");
                }
            }
        }

        /// <summary>
        /// Reset the viewModels strings for user entry.
        /// </summary>
        public void ClearOctetStrings()
        {
            // Goes through the Address setter so that validation and notifications run; the view
            // model then reports the empty-address error.
            Address = string.Empty;
        }

        /// <summary>
        /// Attempt to parse an IPAddress from the current Address
        /// string.
        /// </summary>
        private void ParseAndValidateAddress()
        {
            bool isValid = true;
            string errorMessage = string.Empty;
            // A null, empty or whitespace-only string counts as empty, so it gets the empty
            // message and not the invalid-format message.
            IsAddressEmpty = string.IsNullOrWhiteSpace(address);
            if (!IsAddressEmpty)
            {
                ushort[] bytes;
                // Eight 16-bit groups make up the 128 bits of an IPv6 address.
                bytes = new ushort[8];
                // Surrounding whitespace is trimmed before parsing, so " ::1 " is treated like
                // "::1"; the stored Address keeps the spaces.
                if (IPAddressStringHelper.TryGetIPv6AddressBytes(address.Trim(), bytes))
                {
                    isValid = true;
                }
                else
                {
                    isValid = false;
                    errorMessage = StringProvider.LoadString("IPv6Address_Invalid");
                }
            }
            else
            {
                isValid = false;
                errorMessage = StringProvider.LoadString("IPAddressOctet_Empty");
            }

            // The results are gathered in locals and assigned once at the end, so each property
            // raises at most one change notification per validation.
            this.IsValid = isValid;
            // On success this becomes string.Empty, which clears any earlier error shown to the
            // user.
            this.ErrorDetails = errorMessage;
        }
    }
}
