using System.Windows;
using System.Windows.Controls;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Monitor management window
    /// </summary>
    internal partial class MonitorManagementWindow : DXWindow
    {
        public MonitorManagementWindow()
        {
            // Loaded fires after construction completes, so attaching it before
            // InitializeComponent changes nothing.
            Loaded += WindowLoadedHandler;
            InitializeComponent();
        }

        /// <summary>
        /// Move focus to the first UI element so that the next nav up button, which eventually includes the back button, can receive focus appropriately
        /// </summary>
        private void WindowLoadedHandler(object sender, System.EventArgs e)
        {
            // First moves focus to the first focusable element in tab order.
            MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
        }

        /// <summary>
        /// Toggle the video output's AllowVideoOutput property
        /// </summary>
        private void OnAllowVideoOutputButtonClick(object sender, RoutedEventArgs e)
        {
            // Each button's DataContext is its row's VideoOutputViewModel, and any other context
            // is ignored. The sender must be a Button, or this line throws.
            var videoOutputVM = (sender as Button).DataContext as VideoOutputViewModel;
            if (videoOutputVM != null)
            {
                videoOutputVM.AllowVideoOutput = !videoOutputVM.AllowVideoOutput;
            }
        }
    }
}
