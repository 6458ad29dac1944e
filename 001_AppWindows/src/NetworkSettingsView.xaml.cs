/*
 * Code-behind for the network settings view. Two buttons each ask the user to confirm a change in
 * a message window before the view model carries it out. The operational mode button reads the
 * current mode from the view model's latest snapshot, builds the prompt text from it and, on Yes,
 * calls ExecuteChangeOperationalModeOnUIThread. The link redundancy button does the same with
 * EnableNetworkBonding and ExecuteChangeLinkRedundancyOnUIThread.
 */
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using AppAndDevice;
using AppCommon;
using AppCommon.ViewModels;
using DevExpress.Xpf.Editors;
using Extio3.Types;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace AppWindows
{
    public partial class NetworkSettingsView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        public NetworkSettingsView()
        {
            InitializeComponent();
        }

        private void ChangeButtonClick(object sender, RoutedEventArgs e)
        {
            // The view model is looked up from the clicked button's DataContext, unlike the
            // redundancy handler, which passes null.
            var dc = (e.Source as Button).DataContext;

            var vm = GetViewModel(dc);
            var operationalMode = vm.LatestSnapshot?.Context?.CommonInformation?.OperationalMode;

            // Only the WAN modes, the LAN modes and the receiver modes (as the multi-unit change
            // switches) can be toggled; any other or unknown mode, including a missing snapshot,
            // leaves the click without effect.
            if (operationalMode == OperationalMode.SingleWan || operationalMode == OperationalMode.DualWan ||
                operationalMode == OperationalMode.WAN_Side_Receives_LAN_Side_Transmits || operationalMode == OperationalMode.LAN_Over_WAN ||
                operationalMode == OperationalMode.Receiver || operationalMode == OperationalMode.CasterReceiver)
            {
                // Only SingleWan sets isWan, which brings the WAN label and "1400" in the details.
                // Every other allowed mode, DualWan included, takes the network label and "1500".
                var isWan = operationalMode == OperationalMode.SingleWan;

                string wanNetwork = StringProvider.LoadString("OperationalMode_Wan");
                string lan = StringProvider.LoadString("OperationalMode_Network");
                string title = StringProvider.LoadString("OperationalModeChange_Title");
                // The description format depends on IsMultiUnitView. The single-unit string still
                // goes through string.Format with the label, which only shows if it holds a
                // placeholder.
                string descriptionFormat = StringProvider.LoadString(IsMultiUnitView
                    ? "OperationalModeChange_MultiUnit_Description_Format"
                    : "OperationalModeChange_SingleUnit_Description");
                string detailsFormat = StringProvider.LoadString("OperationalModeChange_Details_Format");
                var description = string.Format(descriptionFormat, isWan ? wanNetwork : lan);
                var details = string.Format(detailsFormat, isWan ? "1400" : "1500");

                if (UIHelper.ShowMessage(title, description, details, null, Application.Current.MainWindow, true) == MessageWindowResult.Yes)
                {
                    vm.ExecuteChangeOperationalModeOnUIThread();
                }
            }
        }

        private void ChangeLinkRedundancyButtonClick(object sender, RoutedEventArgs e)
        {
            var vm = GetViewModel(null);
            if (vm != null)
            {
                // A missing snapshot, context or settings counts as bonding off, so the prompt
                // then offers to enable redundancy.
                var enableRedundancy = vm.LatestSnapshot?.Context?.CommonSettings?.EnableNetworkBonding ?? false;
                var title = StringProvider.LoadString("NetworkRedundancy_HelperPopupTitle");
                string description;
                string details;
                if (enableRedundancy)
                {
                    description = StringProvider.LoadString("NetworkRedundancy_HelperPopupDisableRedundancyDescription");
                    details = StringProvider.LoadString("NetworkRedundancy_HelperPopupDisableRedundancyDetails");
                }
                else
                {
                    description = StringProvider.LoadString("NetworkRedundancy_HelperPopupEnableRedundancyDescription");
                    details = StringProvider.LoadString("NetworkRedundancy_HelperPopupEnableRedundancyDetails");
                }

                // Any answer other than Yes leaves the setting as it is.
                if (UIHelper.ShowMessage(title, description, details, null, Application.Current.MainWindow, true) == MessageWindowResult.Yes)
                {
                    vm.ExecuteChangeLinkRedundancyOnUIThread();
                }
            }
        }
    }
}
