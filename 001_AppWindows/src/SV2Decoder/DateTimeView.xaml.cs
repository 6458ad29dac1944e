/*
 * A user control that callers show or hide through the IView methods, each of which only sets the
 * control's own Visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// Interaction logic for DateTimeView.xaml
    /// </summary>
    public partial class DateTimeView : UserControl, IView
    {
        public DateTimeView()
        {
            InitializeComponent();
        }

        public void OpenView()
        {
            this.Visibility = Visibility.Visible;
        }

        public void CloseView()
        {
            // Collapsed, unlike Hidden, also frees the control's layout space.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
