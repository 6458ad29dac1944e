using System;
using System.Globalization;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Backs one of the four address fields: keeps the typed text, the last accepted byte, and
    /// whether the text is currently acceptable.
    /// </summary>
    public class IPAddressOctetViewModel : ObservableObject
    {
        private PartValidationDelegate validator;

        private bool isValid;
        private byte octet;
        /// <summary>
        /// Starts as the empty-field message, but the constructor re-validates at once and replaces
        /// it with the actual result.
        /// </summary>
        private string errorDetails = StringProvider.LoadString("Field_Empty");
        private string octetString = string.Empty;

        public IPAddressOctetViewModel(byte octet)
        {
            this.octet = octet;
            octetString = octet.ToString();
            // Runs before the validator is assigned by the chained constructor, which validates
            // again once the validator is set.
            ParseAndValidateOctetString();
        }

        public IPAddressOctetViewModel(byte octet, PartValidationDelegate validator)
            : this(octet)
        {
            this.validator = validator;
            ParseAndValidateOctetString();
        }

        public byte Octet
        {
            get { return octet; }

            set
            {
                if (octet != value)
                {
                    octet = value;
                    SignalPropertyChanged("Octet");
                }
            }
        }

        public string Value
        {
            get { return octetString; }

            set
            {
                if (octetString != value)
                {
                    octetString = value;
                    ParseAndValidateOctetString();
                    SignalPropertyChanged("Value");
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

        public string ErrorDetails
        {
            get { return errorDetails; }

            private set
            {
                if (value != errorDetails)
                {
                    errorDetails = value;
                    SignalPropertyChanged("ErrorDetails");
                }
            }
        }

        /// <summary>
        /// Returns true when the text was normalized to its canonical form, e.g. "007" becomes "7";
        /// callers here ignore that result.
        /// </summary>
        private bool ParseAndValidateOctetString()
        {
            bool isValid = true;
            bool updateOctetString = false;
            string errorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(octetString) == false)
            {
                int parsedOctet;

                //try to parse string into a base-10 octet. If it fails, report the error.
                if (int.TryParse(octetString, NumberStyles.None, CultureInfo.InvariantCulture, out parsedOctet))
                {
                    //clamps the parsed integer to valid octet ranges 0..255 [0x00..0xff] seamlessly
                    int constrainedOctet = Math.Min(Math.Max(0, parsedOctet), 255);

                    // Equal only when the parsed value already lay in 0..255; e.g. 300 clamps to
                    // 255 and is rejected below.
                    if (parsedOctet == constrainedOctet)
                    {
                        //trigger external validation routine if given and allow it to interrogate octet validity.
                        //if validator rejects the octet, then it provides an explanation why.
                        if (validator != null)
                        {
                            // The validator may set isValid to false; Octet then keeps its
                            // previous value rather than being cleared.
                            validator(this, parsedOctet, out isValid, out errorMessage);
                        }

                        //if valid, update the octet.
                        //note that this is also where the property setter for the Octet property gets called.
                        if (isValid)
                        {
                            // octetString is written directly, without the Value setter, so no
                            // extra "Value" change is raised from inside validation.
                            string octetStringCheckValue = parsedOctet.ToString();
                            if (octetString != octetStringCheckValue)
                            {
                                octetString = octetStringCheckValue;
                                updateOctetString = true;
                            }

                            // Octet changes only after the text passed validation; the parent
                            // relies on this "Octet" change to copy the byte into its address.
                            Octet = (byte)parsedOctet;
                        }
                    }
                    else
                    {
                        // The validator runs first so it can supply its own message, e.g. the
                        // 1..255 message for the first field, before the generic range message is
                        // used.
                        if (validator != null)
                        {
                            validator(this, parsedOctet, out isValid, out errorMessage);
                        }

                        if (isValid)
                        {
                            isValid = false;
                            errorMessage = StringProvider.LoadString("IPAddressOctet_OutOf0_255Range");
                        }
                    }
                }
                else
                {
                    isValid = false;
                    errorMessage = StringProvider.LoadString("IPAddressOctet_NumericalValue");

                    //clear the octet value when the IP Address entered is not valid.
                    Octet = 0;
                }
            }
            else
            {
                isValid = false;
                errorMessage = StringProvider.LoadString("Field_Empty");

                //clear the octet value when the IP Address entered is not valid.
                Octet = 0;
            }

            // Assigned after Octet so listeners reacting to "IsValid" already see the updated
            // byte.
            IsValid = isValid;
            ErrorDetails = errorMessage;

            return updateOctetString;
        }
    }
}
