using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

using AppCommon.ViewModels.Decoder;

using DevExpress.Xpf.Core;

using QUALETRO.Types.Decoder;



namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// Interaction logic for PanelSettingsWindow.xaml
    /// </summary>
    public class PanelSettingsWindow : DXWindow, System.Windows.Markup.IComponentConnector
    {
        private bool _contentLoaded;

        public PanelSettingsWindow()
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }


        public PanelViewModel PanelViewModel { get; internal set; }
        
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as StreamVideoSettingsViewModel)?.LoadFrom(PanelViewModel);
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            (this.DataContext as StreamVideoSettingsViewModel)?.SaveTo(PanelViewModel);
            this.Close();
        }

        private void Reset_OnClick(object sender, RoutedEventArgs e)
        {
            (this.DataContext as StreamVideoSettingsViewModel)?.Reset();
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
            System.Uri resourceLocater = new System.Uri("/AppWindows;component/src/sv2decoder/panelsettingswindow.xaml", System.UriKind.Relative);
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
                    ((AppWindows.SV2Decoder.PanelSettingsWindow)(target)).Loaded += new RoutedEventHandler(this.OnLoaded);
                    return;
                case 2:
                    ((System.Windows.Controls.Button)(target)).Click += new RoutedEventHandler(this.Reset_OnClick);
                    return;
                case 3:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnApply);
                    return;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
