/*
 * Code-behind for the RS232 settings page that only loads its markup in the constructor and
 * defines no handlers or logic of its own.
 */
using System.Windows.Controls;

using AppAndDevice;
using AppCommon.ViewModels;
using Extio3.Types;

using DevExpress.Xpf.Editors;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for RS232SettingsView.xaml
    /// </summary>
    public partial class RS232SettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public RS232SettingsView()
        {
            InitializeComponent();
        }
    }
}
