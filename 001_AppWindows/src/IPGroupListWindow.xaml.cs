/*
 * Shows network address text supplied by the caller in a document box, with a button that copies
 * that text to the clipboard.
 */
using DevExpress.Xpf.Core;
using System.Windows;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for IPGroupListWindow.xaml
    /// </summary>
    public partial class IPGroupListWindow : DXWindow
    {

        public IPGroupListWindow()
        {
            InitializeComponent();
            buttonClipboardCopy.Content = AppCommon.StringProvider.LoadString("CopyToClipboard");
        }

        /// <summary>
        /// Each call replaces the whole document with one paragraph holding the given text, so
        /// earlier content is not kept.
        /// </summary>
        public void FillIpList(string textToFill)
        {
            System.Windows.Documents.FlowDocument doc = new System.Windows.Documents.FlowDocument();
            System.Windows.Documents.Paragraph paragraph = new System.Windows.Documents.Paragraph();
            paragraph.Inlines.Add(textToFill);
            doc.Blocks.Add(paragraph);
            groupNetworkAddressText.Document = doc;
        }

        private void Clipboard_ButtonClick(object sender, RoutedEventArgs e)
        {
            // Copying runs only when a Button raised the event, and the range spans the full
            // document from its start to its end.
            if (sender is System.Windows.Controls.Button) 
            {
                var textRange = new System.Windows.Documents.TextRange(groupNetworkAddressText.Document.ContentStart, groupNetworkAddressText.Document.ContentEnd);
                // One address a line; only the paragraph's closing line break is dropped.
                SafeClipboard.SetText(textRange.Text.TrimEnd());
            }
        }

    }
}
