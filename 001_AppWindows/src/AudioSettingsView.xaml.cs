/*
 * Code-behind for the audio settings page. Besides loading its markup, it recomputes the right
 * offset of the Rx and Tx borders on their canvas as each border's width changes. Between fixed
 * offsets below width 40 and from width 130 up, each border stays centred on a fixed point.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AppAndDevice;
using AppCommon.ViewModels;
using DevExpress.Xpf.Editors;
using Extio3.Types;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for AudioSettingsView.xaml
    /// </summary>
    public partial class AudioSettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public AudioSettingsView()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Keeps the RxBorder positioned on its canvas as its width changes.
        /// </summary>
        private void OnRxBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Between widths 40 and 130 the right offset shrinks by half the extra width, so the
            // border's centre stays 89 from the canvas's right edge. For example, width 100 gives
            // an offset of 69 - 30 = 39.
            if (e.NewSize.Width > 40 && (e.NewSize.Width < 130))
            {
                Canvas.SetRight(this.RxBorder, 69 - (e.NewSize.Width - 40) / 2);
            }
            else if (e.NewSize.Width >= 130)
            {
                Canvas.SetRight(this.RxBorder, 19);
            }
            else if (e.NewSize.Width <= 40)
            {
                Canvas.SetRight(this.RxBorder, 69);
            }
        }

        /// <summary>
        /// Keeps the TxBorder positioned on its canvas as its width changes.
        /// </summary>
        private void OnTxBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 40 && (e.NewSize.Width < 130))
            {
                // Same rule as the Rx border with base 214, so the centre stays 234 from the right
                // edge. For example, width 100 gives 214 - 30 = 184.
                Canvas.SetRight(this.TxBorder, 214 - (e.NewSize.Width - 40) / 2);
            }
            else if (e.NewSize.Width >= 130)
            {
                Canvas.SetRight(this.TxBorder, 169);
            }
            else if (e.NewSize.Width <= 40)
            {
                Canvas.SetRight(this.TxBorder, 214);
            }
        }
    }
}
