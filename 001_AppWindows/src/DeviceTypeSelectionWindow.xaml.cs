/*
 * Result starts as None. Closing by Escape or the title bar turns it into Cancel, while the OK and
 * Cancel buttons set it before closing. DeviceType starts as Transmitter, which matches the radio
 * button checked on load, and afterwards changes only through the radio handler.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AppWindows
{
    // A simple window to ask the user if they would like to open the transmitter or receiver settings.
    public partial class DeviceTypeSelectionWindow : DXWindow
    {
        public DeviceTypeSelectionWindow(string title, string message, string details)
        {
            InitializeComponent();
            this.Result = MessageWindowResult.None;
            this.DeviceType = Extio3.Types.DeviceType.Transmitter;

            this.Title = title;
            this.textBlockMessage.Text = message;
            this.textBlockDetails.Text = details;

            this.Closing += this.WindowClosing;
            this.PreviewKeyDown += this.PreviewKeyDownHandler;
            this.PreviewMouseDoubleClick += this.Window_PreviewMouseDoubleClick;
            this.Loaded += Window_Loaded;
        }

        public MessageWindowResult Result { get; private set; }
        public Extio3.Types.DeviceType DeviceType { get; set; }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            radioOpenTransmitterSettings.IsChecked = true;
            radioOpenTransmitterSettings.Focus();
        }

        void Window_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks are swallowed before any child control sees them.
            e.Handled = true;
        }

        void WindowClosing(object sender, EventArgs e)
        {
            if (this.Result == MessageWindowResult.None)
                this.Result = MessageWindowResult.Cancel;

            // Owner must be set before the window closes; it is activated so that focus returns to
            // it.
            this.Owner.Activate();
        }

        void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.Result = MessageWindowResult.Ok;
            this.Close();
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.Result = MessageWindowResult.Cancel;
            this.Close();
        }

        void OnRadioButtonSelectDeviceType(object sender, RoutedEventArgs e)
        {
            // Any state other than receiver checked, including an undetermined check, counts as
            // transmitter.
            if (radioOpenReceiverSettings.IsChecked == true)
            {
                this.DeviceType = Extio3.Types.DeviceType.Receiver;
            }
            else
            {
                this.DeviceType = Extio3.Types.DeviceType.Transmitter;
            }
        }
    }
}
