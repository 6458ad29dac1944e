/*
 * Modal dialog that shows one TiledDisplay per output index, taken from an
 * RxAggregationsViewModel. The display stack is built in the constructor and rebuilt on Loaded and
 * whenever the view model's static refresh request asks for it. The window subscribes to that
 * static event on Loaded and unsubscribes on Closed. A refresh request carrying true closes the
 * dialog instead of redrawing.
 */
using System.Windows;
using System.Windows.Controls;

using AppAndDevice;
using AppCommon.ViewModels;
using Extio3.Types;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for RegionSelectionWindow.xaml
    /// </summary>
    internal partial class RegionSelectionWindow : DXWindow
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public RegionSelectionWindow(string messageTitle, string instructions, RxAggregationsViewModel viewModel, SelectionType regionSelectionType, Window owner)
        {
            InitializeComponent();

            // DataContext must be set before Draw runs, because Draw builds nothing unless it
            // holds an RxAggregationsViewModel.
            DataContext = viewModel;
            Owner = owner;
            RegionSelectionType = regionSelectionType;
            MessageTitle = messageTitle;
            Instructions = instructions;
            Loaded += RegionSelectionWindow_Loaded;
            Closed += RegionSelectionWindow_Closed;
            Draw();
        }

        public enum SelectionType
        {
            Audio,
            RS232,
        }

        public SelectionType RegionSelectionType
        {
            get;
            set;
        }

        public string MessageTitle
        {
            get;
            set;
        }

        public string Instructions
        {
            get;
            set;
        }

        private void RegionSelectionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Draw();
            if (DataContext is RxAggregationsViewModel)
            {
                // The event is static, so the handler is removed on Closed; otherwise the static
                // event would keep the closed window reachable and still call its Draw.
                RxAggregationsViewModel.RefreshSelectionWindowRequested += RxAggregationsViewModel_RefreshSelectionWindowRequested;
            }
        }

        private void RegionSelectionWindow_Closed(object sender, System.EventArgs e)
        {
            if (DataContext is RxAggregationsViewModel)
            {
                RxAggregationsViewModel.RefreshSelectionWindowRequested -= RxAggregationsViewModel_RefreshSelectionWindowRequested;
            }
        }

        private void RxAggregationsViewModel_RefreshSelectionWindowRequested(object sender, AppAndDevice.EventArgs<bool> e)
        {
            // A false value rebuilds the tiles. A true value ends the dialog with a false result,
            // the same result Cancel gives.
            if (e.Value == false)
            {
                Draw();
            }
            else
            {
                DialogResult = false;
                Close();
            }
        }

        private void OnButtonDoneClick(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it and hands the
            // value back to the caller.
            DialogResult = true;
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// The stack is cleared first, so repeated calls replace the displays rather than adding
        /// more. Each output's display gets its tiles, drag-drop mode None and this window as
        /// parent. An output with no entry in DisplayOutputLayoutsByOutputIndex keeps whatever
        /// DisplayLayoutRegion the TiledDisplay starts with.
        /// </summary>
        private void Draw()
        {
            if (DataContext is RxAggregationsViewModel viewModel)
            {
                stackPanelTiledDisplays.Children.Clear();

                foreach (var outputPair in viewModel.TiledViewModelsByOutputIndex)
                {
                    int outputIndex = outputPair.Key;
                    var tiledViewModels = outputPair.Value;
                    TiledDisplay display = new TiledDisplay()
                    {
                        TiledViewModels = tiledViewModels,
                        Margin = new Thickness(4, 2, 4, 2),
                        DragDropMode = TiledDisplay.DragDropModeType.None,
                        ParentView = this,
                    };
                    if (viewModel.DisplayOutputLayoutsByOutputIndex.TryGetValue(outputIndex, out DisplayOutputLayoutRegions layout))
                    {
                        display.DisplayLayoutRegion = layout;
                    }

                    // This just wires up the global sources to take precedence (hack)
                    display.DataContext = viewModel;
                    stackPanelTiledDisplays.Children.Add(display);
                }
            }
        }
    }
}
