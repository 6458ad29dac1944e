/*
 * Backs a Tx details panel. A button toggles the IsExpanded property, and disabling the control
 * collapses its expander. A Ctrl+Shift click on the telemetry label toggles advanced statistics in
 * the view model, copy buttons put their CommandParameter text on the clipboard, and the USB
 * element's background follows the Output element's visibility.
 */
using AppCommon.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for TxDetailsView.xaml
    /// </summary>
    public partial class TxDetailsView : UserControl 
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
                "IsExpanded",
                typeof(bool),
                typeof(TxDetailsView),
                new PropertyMetadata(false));

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }


        public TxDetailsView()
        {
            InitializeComponent();
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            IsExpanded = !IsExpanded;
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Collapse the expander if we disable the Tx
            if (!(bool)e.NewValue)
                expander.IsExpanded = false;
        }

        private void TelemetryLabel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as TxDetailsViewModel;
            // Needs either Ctrl key together with either Shift key. The mouse event is not marked
            // handled, so the click still reaches the label.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    viewModel.ShowAdvancedStatistics = !viewModel.ShowAdvancedStatistics;
                }
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            var copyButton = sender as Button;
            if (copyButton != null)
            {
                var text = copyButton.CommandParameter as string;
                // Copies nothing when the button's CommandParameter is missing, is not a string,
                // or is empty.
                if (!string.IsNullOrEmpty(text))
                {
                    SafeClipboard.SetText(text);
                }
            }
        }

        private void OnOutputVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While Output is visible, USB is transparent; otherwise it takes the Background of
            // the Border stored as the BackgroundBrush resource.
            USB.Background = Output.IsVisible ? Brushes.Transparent : (this.Resources["BackgroundBrush"] as Border).Background; 
        }
    }
}
