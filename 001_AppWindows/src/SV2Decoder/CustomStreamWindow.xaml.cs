using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using AppCommon;
using AppCommon.ViewModels;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;

using QUALETRO.Types;

namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// Interaction logic for CustomStreamWindow.xaml
    /// </summary>
    public class CustomStreamWindow : DXWindow, System.Windows.Markup.IComponentConnector
    {
        private bool isPasswordNullOrEmpty;

        internal System.Windows.Controls.Grid CommonGrid;
        internal ComboBoxEdit ComboBoxStreamingProtocol;
        internal System.Windows.Controls.Grid RtspGrid;
        internal TextEdit UriTextEdit;
        internal TextEdit UsernameTextEdit;
        internal PasswordBoxEdit PasswordTextEdit;
        internal System.Windows.Controls.Grid Mp2tsGrid;
        internal TextEdit MP2TSAddress;
        internal TextEdit MP2TSEncoderAddress;
        internal System.Windows.Controls.Grid SRTGrid;
        internal TextEdit SRTEncoderAddress;
        internal PasswordBoxEdit SRTPassphraseTextEdit;
        internal System.Windows.Controls.Button AddStreamButton;
        private bool _contentLoaded;

        /// <summary>
        /// New Stream Window
        /// </summary>
        public CustomStreamWindow(Window owner)
        {
            this.InitializeComponent();
            this.Owner = owner;
            this.isPasswordNullOrEmpty = true;
        }

        /// <summary>
        /// On Properties Changed callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(Sv2DecCustomStreamItemViewModel.RoutingScheme)))
            {
                this.MP2TSAddress.DoValidate();
                this.MP2TSEncoderAddress.DoValidate();
            }
        }

        /// <summary>
        /// Validate Friendly Name Callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidateFriendlyName(object sender, ValidationEventArgs e)
        {
            e.IsValid = !string.IsNullOrWhiteSpace((string)e.Value);
            e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
            e.ErrorContent = StringProvider.LoadString("InvalidProperty_FriendlyName");
        }

        /// <summary>
        /// Validate Uri
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidateUri(object sender, ValidationEventArgs e)
        {
            try
            {
                e.IsValid = !string.IsNullOrWhiteSpace((string)e.Value);
                if (e.IsValid)
                {
                    var url = new Uri((string)e.Value);
                    e.IsValid &= !string.IsNullOrWhiteSpace(url.ToString());
                    e.IsValid &= !string.IsNullOrWhiteSpace(url.Host.ToString());
                }
            }
            catch
            {
                e.IsValid = false;
            }
            e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
            e.ErrorContent = StringProvider.LoadString("InvalidProperty_URI");
        }

        /// <summary>
        /// Checks if the Address is valid
        /// </summary>
        /// <param name="address">The address</param>
        /// <returns>True if address is not null or whitespace and can be turned into a non-empty URI, otherwise false</returns>
        private bool ValidateAddress(string address)
        {
            bool returnValue = false;

            if (!string.IsNullOrWhiteSpace(address) && this.DataContext is Sv2DecCustomStreamItemViewModel)
            {
                try
                {
                    var ub = new UriBuilder(address);

                    returnValue = !string.IsNullOrWhiteSpace(ub.Uri.ToString());
                }
                catch
                {
                    // nothing
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Validate address
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidateAddress(object sender, ValidationEventArgs e)
        {
            var isValid = this.ValidateAddress((string)e.Value);

            if (!isValid)
            {
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_URI");
            }

            e.IsValid = isValid;
        }

        private void ValidateMP2TSAddress(object sender, ValidationEventArgs e)
        {
            if ((this.DataContext as Sv2DecCustomStreamItemViewModel) is Sv2DecCustomStreamItemViewModel streamItem &&
                streamItem.RoutingScheme == RoutingScheme.UnicastIpSource)
            {
                e.IsValid = true;
                return;
            }

            if (!this.ValidateAddress((string)e.Value))
            {
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_URI");
            }
            else
            {
                e.IsValid = true;
            }
        }

        private void ValidateMP2TSEncoderAddress(object sender, ValidationEventArgs e)
        {
            bool isValid = false;

            if ((this.DataContext as Sv2DecCustomStreamItemViewModel) is Sv2DecCustomStreamItemViewModel streamItem)
            {
                var address = (string)e.Value;

                if (streamItem.RoutingScheme == RoutingScheme.UnicastIpSource)
                {
                    isValid = ValidateAddress(address);
                }
                else
                {
                    isValid = string.IsNullOrEmpty(address) || ValidateAddress(address);
                }
            }

            if (!isValid)
            {
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_URI");
            }
            else
            {
                e.IsValid = true;
            }
        }

        private void ValidateSRTEncoderAddress(object sender, ValidationEventArgs e)
        {
            if (this.DataContext is Sv2DecCustomStreamItemViewModel streamItem && 
                streamItem.StreamingProtocol == StreamingProtocol.SRT && 
                (streamItem.SrtMode == SrtConnectionMode.Caller || streamItem.SrtMode == SrtConnectionMode.Rendezvous))
            {
                e.IsValid = true;
                return;
            }

            if (!this.ValidateAddress((string)e.Value))
            {
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_URI");
            }
            else
            {
                e.IsValid = true;
            }
        }

        private void ValidateTSBaseport(object sender, ValidationEventArgs e)
        {
            if (string.IsNullOrWhiteSpace((string)e.Value))
            {
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_SV2DEC_TS_BASEPORT_NULL_OR_WHITESPACE");
                return;
            }

            if (!int.TryParse((string)e.Value, out var num))
            {
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_SV2DEC_TS_BASEPORT_NAN");
                return;
            }

            if (num < 1 || num > 65535)
            {
                e.IsValid = false;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_SV2DEC_TS_BASEPORT_OUT_OF_RANGE");
                return;
            }

            e.IsValid = true;
        }

        private void ValidateUsername(object sender, ValidationEventArgs e)
        {
            if (this.DataContext is Sv2DecCustomStreamItemViewModel streamItem && 
                streamItem.StreamingProtocol == StreamingProtocol.RTSP && streamItem.UseAuthentication)
            {
                e.IsValid = !string.IsNullOrWhiteSpace((string)e.Value) || this.isPasswordNullOrEmpty;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_AuthUserNameRequired");
            }
        }

        private void ValidatePassword(object sender, ValidationEventArgs e)
        {
            this.isPasswordNullOrEmpty = string.IsNullOrWhiteSpace((string)e.Value);
            this.UsernameTextEdit.DoValidate();
        }

        private void ValidateLatency(object sender, ValidationEventArgs e)
        {
            try
            {
                if (e.Value == null)
                {
                    e.IsValid = true;
                }
                else if (int.TryParse(e.Value?.ToString(), out var delay))
                {
                    e.IsValid = delay >= 20 && delay <= 2000;
                }
                else
                {
                    e.IsValid = false;
                }
            }
            catch
            {
                e.IsValid = false;
            }
            e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
            e.ErrorContent = StringProvider.LoadString("InvalidProperty_SV2DEC_SRTLATENCY");
        }

        private void ValidatePassphrase(object sender, ValidationEventArgs e)
        {
            if (this.DataContext is Sv2DecCustomStreamItemViewModel streamItem && 
                streamItem.StreamingProtocol == StreamingProtocol.SRT && streamItem.EncryptionKeyLength > 0)
            {
                var passphrase = (string)e.Value;
                e.IsValid = !string.IsNullOrEmpty(passphrase) && passphrase.Length > 9 && passphrase.Length <= 80;
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.ErrorContent = StringProvider.LoadString("InvalidProperty_PassphraseRequiredSmall");
            }
        }

        private void UpdateRoutingScheme()
        {
            if ((this.DataContext as Sv2DecCustomStreamItemViewModel) is Sv2DecCustomStreamItemViewModel streamItem)
            {
                var enumValuesProvider = new Sv2RoutingSchemeEnumValuesProvider();
                System.Collections.Generic.IEnumerable<RoutingScheme> protocolSupported = null;

                if (streamItem.StreamingProtocol == StreamingProtocol.UDP_MP2TS)
                {
                    protocolSupported = enumValuesProvider.GetDecoderMP2TSValues();
                }
                else if (streamItem.StreamingProtocol == StreamingProtocol.SRT)
                {
                    protocolSupported = enumValuesProvider.GetDecoderSRTValues();
                }
                else if (streamItem.StreamingProtocol == StreamingProtocol.RTSP)
                {
                    protocolSupported = null;
                }

                if (protocolSupported != null && !protocolSupported.Contains(streamItem.RoutingScheme ?? RoutingScheme.Multicast))
                {
                    streamItem.RoutingScheme = protocolSupported.First();
                }
            }
        }

        private void AddNewStream_Click(object sender, RoutedEventArgs e)
        {
            // An RTSP stream needs its URL: an empty or unreadable one (ValidateUri) is refused.
            if (this.DataContext is Sv2DecCustomStreamItemViewModel rtspItem && rtspItem.StreamingProtocol == StreamingProtocol.RTSP
                && (!this.UriTextEdit.DoValidate() || rtspItem.Uri == null))
            {
                return;
            }

            this.UpdateRoutingScheme();

            if (this.DataContext is Sv2DecCustomStreamItemViewModel streamItem && streamItem.StreamingProtocol == StreamingProtocol.SRT)
            {
                streamItem.RoutingScheme = RoutingScheme.UnicastIpSource;
                streamItem.UseAuthentication = streamItem.EncryptionKeyLength != 0;
            }

            this.DialogResult = true;
        }

        private void ComboBoxStreamingProtocol_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this.UpdateRoutingScheme();

            if (e.NewValue is StreamingProtocol protocol && protocol == StreamingProtocol.SRT)
            {
                this.SRTEncoderAddress.DoValidate();
            }
        }

        private void NewStreamWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void CustomStreamWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as Sv2DecCustomStreamItemViewModel) is Sv2DecCustomStreamItemViewModel streamItem)
            {
                streamItem.PropertyChanged += this.OnPropertiesChanged;
            }
        }

        private void ComboBoxSRTConnectionType_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this.SRTEncoderAddress.DoValidate();
        }

        private void SRTEncryptionKeyLengthComboBox_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            this.SRTPassphraseTextEdit.DoValidate();
        }

        /// <summary>
        /// Initialize Component code generated by XAML compiler
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/AppWindows;component/src/sv2decoder/customstreamwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode()]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((CustomStreamWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.CustomStreamWindow_Loaded);
                    ((CustomStreamWindow)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.NewStreamWindow_PreviewKeyDown);
                    return;
                case 2:
                    this.CommonGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 3:
                    this.ComboBoxStreamingProtocol = ((DevExpress.Xpf.Editors.ComboBoxEdit)(target));
                    ((DevExpress.Xpf.Editors.ComboBoxEdit)(this.ComboBoxStreamingProtocol)).EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(this.ComboBoxStreamingProtocol_EditValueChanged);
                    return;
                case 4:
                    ((DevExpress.Xpf.Editors.TextEdit)(target)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateFriendlyName);
                    return;
                case 5:
                    this.RtspGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 6:
                    this.UriTextEdit = ((DevExpress.Xpf.Editors.TextEdit)(target));
                    ((DevExpress.Xpf.Editors.TextEdit)(target)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateUri);
                    return;
                case 7:
                    this.UsernameTextEdit = ((DevExpress.Xpf.Editors.TextEdit)(target));
                    ((DevExpress.Xpf.Editors.TextEdit)(this.UsernameTextEdit)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateUsername);
                    return;
                case 8:
                    this.PasswordTextEdit = ((DevExpress.Xpf.Editors.PasswordBoxEdit)(target));
                    ((DevExpress.Xpf.Editors.PasswordBoxEdit)(this.PasswordTextEdit)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidatePassword);
                    return;
                case 9:
                    this.Mp2tsGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 10:
                    this.MP2TSAddress = ((DevExpress.Xpf.Editors.TextEdit)(target));
                    ((DevExpress.Xpf.Editors.TextEdit)(this.MP2TSAddress)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateMP2TSAddress);
                    return;
                case 11:
                    ((DevExpress.Xpf.Editors.TextEdit)(target)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateTSBaseport);
                    return;
                case 12:
                    this.MP2TSEncoderAddress = ((DevExpress.Xpf.Editors.TextEdit)(target));
                    ((DevExpress.Xpf.Editors.TextEdit)(this.MP2TSEncoderAddress)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateMP2TSEncoderAddress);
                    return;
                case 13:
                    this.SRTGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 14:
                    ((DevExpress.Xpf.Editors.ComboBoxEdit)(target)).EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(this.ComboBoxSRTConnectionType_EditValueChanged);
                    return;
                case 15:
                    this.SRTEncoderAddress = ((DevExpress.Xpf.Editors.TextEdit)(target));
                    ((DevExpress.Xpf.Editors.TextEdit)(this.SRTEncoderAddress)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateSRTEncoderAddress);
                    return;
                case 16:
                    ((DevExpress.Xpf.Editors.TextEdit)(target)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateTSBaseport);
                    return;
                case 17:
                    ((DevExpress.Xpf.Editors.SpinEdit)(target)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidateLatency);
                    return;
                case 18:
                    ((DevExpress.Xpf.Editors.ComboBoxEdit)(target)).EditValueChanged += new DevExpress.Xpf.Editors.EditValueChangedEventHandler(this.SRTEncryptionKeyLengthComboBox_EditValueChanged);
                    return;
                case 19:
                    this.SRTPassphraseTextEdit = ((DevExpress.Xpf.Editors.PasswordBoxEdit)(target));
                    ((DevExpress.Xpf.Editors.PasswordBoxEdit)(this.SRTPassphraseTextEdit)).Validate += new DevExpress.Xpf.Editors.Validation.ValidateEventHandler(this.ValidatePassphrase);
                    return;
                case 20:
                    this.AddStreamButton = ((System.Windows.Controls.Button)(target));
                    this.AddStreamButton.Click += new System.Windows.RoutedEventHandler(this.AddNewStream_Click);
                    return;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
