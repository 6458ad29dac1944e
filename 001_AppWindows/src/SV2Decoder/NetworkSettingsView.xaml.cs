/*
 * Shows and hides the network settings panel and exposes the DataContext view model's
 * PropertyChanged notifications as its own ValueChanged event.
 */
using AppCommon.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AppWindows.SV2Decoder
{
    public partial class NetworkSettingsView : UserControl, IView
    {
        /// <summary>
        /// Handlers are attached directly to the Sv2DecNetworkSettingsViewModel that is the
        /// DataContext at subscription time. Subscribing with any other DataContext does nothing,
        /// and removal only detaches if the same view model is still the DataContext.
        /// </summary>
        public event PropertyChangedEventHandler ValueChanged
        {
            add
            {
                Sv2DecNetworkSettingsViewModel viewModel = DataContext as Sv2DecNetworkSettingsViewModel;
                if (viewModel != null)
                    viewModel.PropertyChanged += value;
            }
            remove
            {
                Sv2DecNetworkSettingsViewModel viewModel = DataContext as Sv2DecNetworkSettingsViewModel;
                if (viewModel != null)
                    viewModel.PropertyChanged -= value;
            }
        }

        public NetworkSettingsView()
        {
            InitializeComponent();
        }

        public void OpenView()
        {
            Visibility = Visibility.Visible;
        }

        public void CloseView()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
