using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using AppCommon.ViewModels.Decoder;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;

using QUALETRO.Types.Decoder;



namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// Interaction logic for OutputSettingsWindow.xaml
    /// </summary>
    public class OutputSettingsWindow : DXWindow, System.Windows.Markup.IComponentConnector
    {
        internal CheckBox CheckBoxAutoVideoMode;
        internal CheckBox CheckBoxForceDisplayMode;
        private bool _contentLoaded;

        public OutputSettingsWindow()
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public LayoutViewModel LayoutViewModel { get; internal set; }

        public void ValidateFixedLatency(object sender, ValidationEventArgs validationEventArgs)
        {
            if ((this.DataContext as OutputVideoSettingsViewModel) is OutputVideoSettingsViewModel outputVideoSettingsViewModel)
            {
                if (!outputVideoSettingsViewModel.IsFixedLatencyEnabled || validationEventArgs.Value == null)
                {
                    validationEventArgs.IsValid = true;
                    return;
                }
            }

            if (!uint.TryParse(validationEventArgs.Value?.ToString(), out var value)
                || value < FixedLatencySettings.FixedLatencyMinValue
                || value > FixedLatencySettings.FixedLatencyMaxValue)
            {
                validationEventArgs.IsValid = false;
                validationEventArgs.ErrorContent = "Latency value must be between " +
                                                   $"{FixedLatencySettings.FixedLatencyMinValue} and " +
                                                   $"{FixedLatencySettings.FixedLatencyMaxValue}.";
                return;
            }

            validationEventArgs.IsValid = true;
        }

        public void OnFixedLatencyFocused(object sender, System.EventArgs args)
        {
            if (sender is SpinEdit spinEdit)
            {
                if (spinEdit.DataContext is OutputVideoSettingsViewModel outputVideoSettingsViewModel)
                {
                    outputVideoSettingsViewModel.IsFixedLatencyEnabled = true;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as OutputVideoSettingsViewModel) is OutputVideoSettingsViewModel outputVideoSettingsViewModel)
            {
                outputVideoSettingsViewModel.LoadFrom(LayoutViewModel);
                // Force Display Mode Buttons are Disabled if more than one HDMI Output Present
                if (LayoutViewModel.HDMIOutputs.Count>1)
                {
                    CheckBoxAutoVideoMode.IsEnabled = false;
                    CheckBoxAutoVideoMode.Opacity = 0.5;

                    CheckBoxForceDisplayMode.IsEnabled = false;
                    CheckBoxForceDisplayMode.Opacity = 0.5;
                }
                else
                {
                    CheckBoxAutoVideoMode.IsEnabled = true;
                    CheckBoxAutoVideoMode.Opacity = 1;

                    CheckBoxForceDisplayMode.IsEnabled = true;
                    CheckBoxForceDisplayMode.Opacity = 1;
                }
            }
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            (this.DataContext as OutputVideoSettingsViewModel)?.SaveTo(LayoutViewModel);
            this.Close();
        }

        private void ComboBox_ForceVideoDropDownOpened(object sender, System.EventArgs e)
        {
            if ((this.DataContext as OutputVideoSettingsViewModel) is OutputVideoSettingsViewModel outputVideoSettingsViewModel)
            {
                outputVideoSettingsViewModel.IsForceDisplayModeChecked = true;
            }
        }

        private void ComboBox_ForcePixelFormatDropDownOpened(object sender, System.EventArgs e)
        {
            if ((this.DataContext as OutputVideoSettingsViewModel) is OutputVideoSettingsViewModel outputVideoSettingsViewModel)
            {
                outputVideoSettingsViewModel.IsForcePixelFormatChecked = true;
            }
        }

        /// <summary>
        /// InitializeComponent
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
            System.Uri resourceLocater = new System.Uri("/AppWindows;component/src/sv2decoder/outputsettingswindow.xaml", System.UriKind.Relative);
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
                    ((AppWindows.SV2Decoder.OutputSettingsWindow)(target)).Loaded += new RoutedEventHandler(this.OnLoaded);
                    return;
                case 2:
                    this.CheckBoxAutoVideoMode = ((System.Windows.Controls.CheckBox)(target));
                    return;
                case 3:
                    this.CheckBoxForceDisplayMode = ((System.Windows.Controls.CheckBox)(target));
                    return;
                case 4:
                    ((System.Windows.Controls.ComboBox)(target)).DropDownOpened += new System.EventHandler(this.ComboBox_ForceVideoDropDownOpened);
                    return;
                case 5:
                    ((System.Windows.Controls.ComboBox)(target)).DropDownOpened += new System.EventHandler(this.ComboBox_ForcePixelFormatDropDownOpened);
                    return;
                case 6:
                    ((SpinEdit)(target)).Validate += new ValidateEventHandler(this.ValidateFixedLatency);
                    ((SpinEdit)(target)).GotFocus += new RoutedEventHandler(this.OnFixedLatencyFocused);
                    return;
                case 7:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnApply);
                    return;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
