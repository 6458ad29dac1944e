using System.Windows;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Asks for the web proxy address, user name and password. The fields edit the view model,
    /// which writes them straight into its proxy info.
    /// </summary>
    public partial class WebProxy : DXWindow
    {
        public WebProxy(WebProxyViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Gets whether the window was closed without OK (Cancel, Escape or the title bar); then
        /// the caller does not use the entered values.
        /// </summary>
        public bool Cancelled { get; private set; } = true;

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = false;
            Close();
        }
    }
}
