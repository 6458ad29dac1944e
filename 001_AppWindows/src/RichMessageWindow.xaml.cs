using System;
using System.Windows;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// The message box of <see cref="UIHelper.ShowRichMessage"/>: a message above a formatted
    /// document (a list), with OK or Yes/No.
    /// </summary>
    public partial class RichMessageWindow : DXWindow
    {
        private readonly bool yesNo;

        public RichMessageWindow(bool yesNo)
        {
            this.yesNo = yesNo;
            InitializeComponent();
            Result = MessageWindowResult.None;

            yesButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            noButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            okButton.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
            yesButton.IsDefault = yesNo;
            okButton.IsDefault = !yesNo;
            Closing += RichMessageWindow_Closing;
        }

        /// <summary>
        /// The button chosen. Closing the window otherwise gives Cancel for Yes/No and Ok for OK.
        /// </summary>
        public MessageWindowResult Result { get; private set; }

        private void RichMessageWindow_Closing(object sender, EventArgs e)
        {
            if (Result == MessageWindowResult.None)
            {
                Result = yesNo ? MessageWindowResult.Cancel : MessageWindowResult.Ok;
            }
        }

        private void OnYesButtonClick(object sender, RoutedEventArgs e)
        {
            Result = MessageWindowResult.Yes;
            Close();
        }

        private void OnNoButtonClick(object sender, RoutedEventArgs e)
        {
            Result = MessageWindowResult.No;
            Close();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Result = MessageWindowResult.Ok;
            Close();
        }
    }
}
