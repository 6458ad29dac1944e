using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppCommon;
using AppWindows;
using List = System.Windows.Documents.List;

namespace AppWindows
{
    /// <summary>
    /// Class implements different UI helper methods
    /// </summary>
    internal static class UIHelper
    {
        /// <summary>
        /// The image source informational
        /// </summary>
        public static readonly ImageSource ImageSourceInfo = new BitmapImage(new Uri(string.Format("pack://application:,,,{0}", "/Images/Icons/info.png"), UriKind.RelativeOrAbsolute));

        /// <summary>
        /// The image source warning
        /// </summary>
        public static readonly ImageSource ImageSourceWarning = new BitmapImage(new Uri(string.Format("pack://application:,,,{0}", "/Images/Icons/alert.png"), UriKind.RelativeOrAbsolute));

        /// <summary>
        /// The image source error
        /// </summary>
        public static readonly ImageSource ImageSourceError = new BitmapImage(new Uri(string.Format("pack://application:,,,{0}", "/Images/Icons/error.png"), UriKind.RelativeOrAbsolute));

        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="details">The details.</param>
        /// <param name="imageSource">The image source.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="yesNo">if set to <c>true</c> [yes no].</param>
        /// <param name="showCheckBox">if set to <c>true</c> [show check box].</param>
        /// <param name="checkBoxLabel">The check box label.</param>
        /// <returns></returns>
        public static MessageWindowResult ShowMessage(string title, string message, string details, ImageSource imageSource, Window owner, bool yesNo = false, bool showCheckBox = false, string checkBoxLabel = "", string technicalDetails = null)
        {
            MessageWindow messageWindow = new MessageWindow(yesNo, showCheckBox, checkBoxLabel);

            // An owner that has not been initialised is not assigned. The dialog then opens
            // without an owner instead of being attached to an unready window.
            if (owner != null && owner.IsInitialized == true)
            {
                messageWindow.Owner = owner;
            }

            messageWindow.Title = title;
            messageWindow.textBlockMessage.Text = message;
            messageWindow.textBlockDetails.Text = details;
            messageWindow.textBlockTechnicalDetails.Text = technicalDetails;
            messageWindow.ShowDialog();
            return messageWindow.Result;
        }

        /// <summary>
        /// Shows the configured task window. This is the task dialog style window where the function is configured by options (set in a TaskWindowOptions object)
        /// </summary>
        /// <param name="configOptions">The configuration options.</param>
        /// <returns></returns>
        public static TaskWindowCommonButtonID ShowTaskMessage(TaskWindowOptions configOptions)
        {
            TaskWindow window = new TaskWindow(configOptions);
            window.ShowDialog();
            return window.SelectedButtonID;
        }

        /// <summary>
        /// Shows the rich message.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="list">The list.</param>
        /// <param name="imageSource">The image source.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="yesNo">if set to <c>true</c> [yes no].</param>
        /// <returns></returns>
        public static MessageWindowResult ShowRichMessage(string title, string message, List list, ImageSource imageSource, Window owner, bool yesNo = false)
        {
            RichMessageWindow messageWindow = new RichMessageWindow(yesNo);
            if (owner != null && owner.IsInitialized == true)
            {
                messageWindow.Owner = owner;
            }

            messageWindow.Title = title;
            messageWindow.textBlockMessage.Text = message;
            if (list != null)
            {
                messageWindow.richTextDetails.Document.Blocks.Clear();
                messageWindow.richTextDetails.Document.Blocks.Add(list);
            }

            messageWindow.ShowDialog();

            return messageWindow.Result;
        }

        /// <summary>
        /// Shows a message window displaying the result of saving a file to disk.
        /// </summary>
        /// <param name="title">Window title.</param>
        /// <param name="message">General Message.</param>
        /// <param name="details">Details - generally the file name that was saved.</param>
        /// <param name="owner">The owner of the message window.</param>
        /// <param name="showOpenFileLocation">Whether or not to show the "open file location" button.</param>
        /// <returns></returns>
        public static MessageWindowResult ShowSaveFileResultMessage(string title, string message, string details, Window owner, bool showOpenFileLocation = true)
        {
            var window = new SaveFileResultWindow(showOpenFileLocation);
            if (owner != null && owner.IsInitialized)
            {
                window.Owner = owner;
            }

            window.Title = title;
            window.textBlockMessage.Text = message;
            window.textBlockDetails.Text = details;
            window.ShowDialog();
            return window.Result;
        }

        /// <summary>
        /// Shows the help file.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public static void ShowHelpFile(Window owner)
        {
            bool success = false;
            var helpFile = string.Empty;

            try
            {
                var files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.chm");
                if (files.Length > 0)
                {
                    // When several .chm files exist, the choice depends on the order GetFiles
                    // returns them in.
                    helpFile = files[0];
                    Process.Start(helpFile);
                    success = true;
                }
            }
            catch (Win32Exception ex)
            {
                Log.Error(ex, "Help file '" + helpFile + "' cannot be found.");
            }

            // Display an error message if we could not locate the file
            if (!success)
            {
                ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                            StringProvider.LoadString("ShowHelpFileFailed"),
                            null,
                            ImageSourceError,
                            owner);
            }
        }
    }
}
