/*
 * Dialog window that keeps a CancellationTokenSource given by its creator; clicking the cancel
 * button signals cancellation on it and then closes the window.
 */
using DevExpress.Xpf.Core;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Logika interakcji dla klasy ProgressBarWithCancel.xaml
    /// </summary>
    public partial class ProgressBarWithCancel : DXWindow
    {
        /// <summary>
        /// Supplied by the caller, who observes its token; this window only calls Cancel on it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public ProgressBarWithCancel(CancellationTokenSource cancellationTokenSource)
        {
            InitializeComponent();
            this.cancellationTokenSource = cancellationTokenSource;
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            cancellationTokenSource.Cancel();
            this.Close();
        }
    }
}
