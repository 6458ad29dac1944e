/*
 * Shows and hides the RS232 settings panel when opened and closed, without touching its
 * DataContext.
 */
using System.Windows.Controls;

namespace AppWindows.SV2Decoder
{
    public partial class RS232SettingsView : UserControl, IView
    {
        public RS232SettingsView()
        {
            InitializeComponent();
        }

        public void OpenView()
        {
            Visibility = System.Windows.Visibility.Visible;
        }

        public void CloseView()
        {
            Visibility = System.Windows.Visibility.Collapsed;
        }
    }
}
