using System.Windows;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Lets the user pick one of the fast encoding presets of a streaming service; the choice is
    /// written to the view model's FastEncodingPreset.
    /// </summary>
    public partial class SelectFastCdnSettings : DXWindow
    {
        public SelectFastCdnSettings(SelectFastCdnSettingsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Gets whether the window was closed without OK (Cancel, Escape or the title bar); then
        /// the caller ignores the preset.
        /// </summary>
        public bool Cancelled { get; private set; } = true;

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = false;
            Close();
        }
    }
}
