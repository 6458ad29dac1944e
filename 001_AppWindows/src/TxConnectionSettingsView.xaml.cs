/*
 * Hosts the Tx connection settings layout on Extio3BaseView, so it gets the base class's
 * visibility-driven IsMultiUnitView flag and view-model lookup without logic of its own.
 */
using AppAndDevice;
using AppCommon.ViewModels;
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for TxConnectionSettings.xaml
    /// </summary>
    public partial class TxConnectionSettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(
            LogManager.GetCurrentClassLogger(), SourceFileLocationHelper.GetSourceFilePath());

        public TxConnectionSettingsView()
        {
            InitializeComponent();
        }
    }
}
