using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// The message box of <see cref="UIHelper.ShowMessage"/>: a message, its details and technical
    /// details, OK or Yes/No, and an optional check box whose state is carried in the result.
    /// </summary>
    public partial class MessageWindow : DXWindow
    {
        private readonly bool yesNo;

        public MessageWindow(bool yesNo, bool showCheckBox, string checkBoxLabel)
        {
            this.yesNo = yesNo;
            InitializeComponent();
            Result = MessageWindowResult.None;

            yesButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            noButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            okButton.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
            yesButton.IsDefault = yesNo;
            okButton.IsDefault = !yesNo;
            checkBox.Visibility = showCheckBox ? Visibility.Visible : Visibility.Collapsed;
            checkBox.Content = checkBoxLabel;
            Closing += MessageWindow_Closing;
        }

        /// <summary>
        /// The button chosen; Yes and Ok become YesAndChecked and OkAndChecked when the check box
        /// is checked. Closing the window otherwise gives Cancel for Yes/No and Ok for OK.
        /// </summary>
        public MessageWindowResult Result { get; private set; }

        private bool IsChecked => checkBox.Visibility == Visibility.Visible && checkBox.IsChecked == true;

        private void MessageWindow_Closing(object sender, EventArgs e)
        {
            if (Result == MessageWindowResult.None)
            {
                Result = yesNo ? MessageWindowResult.Cancel : MessageWindowResult.Ok;
            }
        }

        private void OnTechnicalDetailsTextChanged(object sender, TextChangedEventArgs e)
        {
            textBlockTechnicalDetails.Visibility = string.IsNullOrEmpty(textBlockTechnicalDetails.Text) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnYesButtonClick(object sender, RoutedEventArgs e)
        {
            Result = IsChecked ? MessageWindowResult.YesAndChecked : MessageWindowResult.Yes;
            Close();
        }

        private void OnNoButtonClick(object sender, RoutedEventArgs e)
        {
            Result = MessageWindowResult.No;
            Close();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Result = IsChecked ? MessageWindowResult.OkAndChecked : MessageWindowResult.Ok;
            Close();
        }
    }
}
