/*
 * A result dialog shown after a file save that records in Result which way it ended, for the
 * caller to read once it closes. Result starts as None, and the OK and open-location buttons set
 * it before closing. The Closing handler turns a still-None result, such as after Escape, into Ok
 * and then activates the owner. Double clicks inside the window are swallowed.
 */
using AppCommon;
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace AppWindows
{
    /// <summary>
    /// Save result window View class
    /// </summary>
    public partial class SaveFileResultWindow : DXWindow
    {
        /// <summary>
        /// Fixed at construction and exposed read-only through ShowOpenFileLocation.
        /// </summary>
        private bool showOpenFileLocation;

        public SaveFileResultWindow(bool showOpenFileLocation = true)
        {
            this.showOpenFileLocation = showOpenFileLocation;
            InitializeComponent();
            Result = MessageWindowResult.None;
            Closing += SaveFileResultWindow_Closing;
            PreviewKeyDown += PreviewKeyDownHandler;
            PreviewMouseDoubleClick += SaveFileResultWindow_PreviewMouseDoubleClick;
        }

        /// <summary>
        /// Gets the message dialog result
        /// </summary>
        public MessageWindowResult Result { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the OpenFileLocation button is shown
        /// </summary>
        public bool ShowOpenFileLocation { get { return showOpenFileLocation; } }
        
        private void SaveFileResultWindow_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled keeps a double click from reaching any element in
            // the window.
            e.Handled = true;
        }

        private void SaveFileResultWindow_Closing(object sender, EventArgs e)
        {
            if (Result == MessageWindowResult.None)
                Result = MessageWindowResult.Ok;

            // Owner must be set before the window closes, because Activate on a null Owner throws.
            Owner.Activate();
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Result = MessageWindowResult.Ok;
            Close();
        }

        private void OnOpenFileLocationButtonClick(object sender, RoutedEventArgs e)
        {
            Result = MessageWindowResult.OpenFileLocation;
            Close();
        }
    }
}
