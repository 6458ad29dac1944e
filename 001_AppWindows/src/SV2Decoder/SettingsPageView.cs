using System.Windows;
using System.Windows.Controls;

namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// A decoder settings page that has no view of its own: it shows its data context and is
    /// opened and closed like the other pages.
    /// </summary>
    public class SettingsPageView : ContentControl, IView
    {
        public SettingsPageView()
        {
            SetBinding(ContentProperty, new System.Windows.Data.Binding());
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
