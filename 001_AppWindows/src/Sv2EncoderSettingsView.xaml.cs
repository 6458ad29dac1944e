/*
 * Code-behind for an encoder settings user control that works on one unit or, when IsMultiUnit is
 * true, on a multi-unit view model whose master settings go to several units. When the control
 * becomes visible it attaches these handlers to the view model's apply, credential and
 * external-change events and synchronizes; when hidden it detaches them and resets or deactivates
 * the view model. A list of section items decides which of five panels is shown. Button, popup and
 * spin handlers add, remove and adjust modules, ports and frame sizes on the view model in the
 * clicked element's DataContext. The remaining handlers cover log and audit downloads, log
 * erasing, configuration dialogs, network folders, live streams and USB eject, and report results
 * in message boxes and progress monitors.
 */
using App.Common;
using App.Common.Util;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;
using AppWindows.Helpers;
using Autofac;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Grid;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using App.Common.ViewModels;
using QUALETRO.Types;
using KVMClient;
using DialogResult = System.Windows.Forms.DialogResult;
using Result = Extio3.Types.Result;
using ResultValue = Extio3.Types.ResultValue;
using AggregateResult = Extio3.Types.AggregateResult;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using SV2Client;

namespace AppWindows
{
    public partial class Sv2EncoderSettingsView : UserControl
    {
        /// <summary>
        /// Registered without metadata, so it defaults to false. OnIsVisibleChanged and most button
        /// handlers read it to pick the Sv2MultiEncoderSettingsViewModel path over the single-unit
        /// Sv2EncoderSettingsViewModel path. It must match the DataContext type, because the
        /// multi-unit path casts DataContext to that class.
        /// </summary>
        public static readonly DependencyProperty IsMultiUnitProperty =
            DependencyProperty.Register(
                "IsMultiUnit",
                typeof(bool),
                typeof(Sv2EncoderSettingsView));

        /// <summary>
        /// This class only writes this property: it is true while a multi-unit view is visible and
        /// false otherwise.
        /// </summary>
        public static readonly DependencyProperty UpdateEnableStateProperty =
            DependencyProperty.Register(
                "UpdateEnableState",
                typeof(bool),
                typeof(Sv2EncoderSettingsView));

        /// <summary>
        /// Matches each run of characters that is not an ASCII letter, digit, underscore, space or
        /// hyphen. OnEnterDebugControlStringButtonClick replaces those runs with nothing, so an
        /// entry such as "log:on; lvl=2" is sent as "logon lvl2".
        /// </summary>
        private static readonly Regex AllowedDebugOptionCharsRegex = new Regex("[^A-Za-z0-9_ -]+");

        /// <summary>
        /// The add-module popup opened last by EncoderAddButtonClickHandler or
        /// ProtocolAddButtonClickHandler. The selection handlers act only while it is set and open,
        /// and afterwards they close it and set it back to null.
        /// </summary>
        private Popup activePopup;
        /// <summary>
        /// Shared with OnNotifySettingsChanged, which starts it, and OnIsVisibleChanged, which
        /// stops it when the control is hidden so a pending tick does not run for a hidden view.
        /// </summary>
        private DispatcherTimer settingsChangedTimer;

        public Sv2EncoderSettingsView()
        {
            // Set before InitializeComponent, so the control starts with updates disabled. Only
            // OnIsVisibleChanged turns it on, and only for the multi-unit view.
            UpdateEnableState = false;
            InitializeComponent();

            // All event wiring to the view model happens in OnIsVisibleChanged rather than here,
            // because DataContext is read each time the visibility changes instead of once at
            // construction.
            IsVisibleChanged += OnIsVisibleChanged;

            // Processing is the only section panel shown at start.
            // ListViewItem_KeyDownAndMouseDownHandler later keeps at most one of these five panels
            // visible, and UpdateListViewSelection maps the visible panel back to the list
            // selection.
            processingPanel.Visibility = Visibility.Visible;
            networkPanel.Visibility = Visibility.Collapsed;
            rs232Panel.Visibility = Visibility.Collapsed;
            dateTimePanel.Visibility = Visibility.Collapsed;
            otherPanel.Visibility = Visibility.Collapsed;

            // One-shot timer used to display notification of settings that have been changed by another app
            settingsChangedTimer = new DispatcherTimer(TimeSpan.FromSeconds(2.0),
                DispatcherPriority.Background, (s, args) =>
                {
                    (s as DispatcherTimer)?.Stop();
                    // Notification label hides
                    panelNotifySettingsChanges.Visibility = Visibility.Collapsed;
                }, Dispatcher);
        }

        public bool IsMultiUnit
        {
            get { return (bool)GetValue(IsMultiUnitProperty); }
            set { SetValue(IsMultiUnitProperty, value); }
        }

        public bool UpdateEnableState
        {
            get { return (bool)GetValue(UpdateEnableStateProperty); }
            set { SetValue(UpdateEnableStateProperty, value); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Depth-first search of the visual tree below current for an ItemsControl named
        /// containerName whose generator holds a container for itemInContainer. If a matching
        /// control lacks the item, its subtree is not searched and the walk moves on to its
        /// siblings. This lets several same-named item controls, one per parent module, be tried in
        /// turn. It returns null when no realized container is found, and callers check for that
        /// before calling BringIntoView.
        /// </summary>
        private static ContentPresenter FindVisualItemInContainer(DependencyObject current, string containerName,
            object itemInContainer)
        {
            int children = VisualTreeHelper.GetChildrenCount(current);
            for (int i = 0; i < children; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(current, i);
                if (child is ItemsControl ic
                    && ic.Name == containerName)
                {
                    // ContainerFromItem returns null when the item is not in this control or its
                    // container has not been generated, and the loop then continues with the next
                    // child.
                    var ret = ic.ItemContainerGenerator.ContainerFromItem(itemInContainer) as ContentPresenter;
                    if (ret != null)
                    {
                        return ret;
                    }
                }
                else
                {
                    ContentPresenter vi = FindVisualItemInContainer(child, containerName, itemInContainer);
                    if (vi != null)
                    {
                        return vi;
                    }
                }
            }

            return null;
        }

        private void ApplyBeginsHandler(object sender, EventArgs e)
        {
            // The splash stays up while a single-unit apply runs. ApplyEndsHandler closes it, or
            // OnIsVisibleChanged does if the view is hidden first.
            SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
        }

        /// <summary>
        /// Closes the progress splash of ApplyBeginsHandler; an exception or a failed result is reported.
        /// </summary>
        private void ApplyEndsHandler(object sender, UnitOperationResultEventArgs e)
        {
            SplashScreenControl.Close();

            // For the detail text, a present SV2Result takes precedence over the exception: its
            // mapped error message is shown, and the exception's message is used only when there
            // is no result.
            if (e.Exception != null || (e.SV2Result != null && !e.SV2Result.IsSuccess))
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                    StringProvider.LoadString("ApplyFailed"),
                    e.SV2Result != null ? StringProvider.GetErrorMessageFromResult(e.SV2Result) : e.Exception.Message,
                    UIHelper.ImageSourceWarning,
                    Application.Current.MainWindow);
            }
        }

        private void MultiApplyBeginsHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs when a multi-unit apply ends. If neither an exception nor an SV2 result comes back,
        /// the per-device tasks in CompletionInfoByTasks are shown in a modal progress monitor, and
        /// the view model's baseline is reset after that dialog returns. Otherwise an apply-failed
        /// message is shown and the baseline is not reset.
        /// </summary>
        private void MultiApplyEndsHandler(object sender, MultiUnitOperationResultEventArgs e)
        {
            Sv2MultiEncoderSettingsViewModel viewModel = DataContext as Sv2MultiEncoderSettingsViewModel;
            var completion = "ApplyFailed";
            if (e.Exception != null || e.SV2Result != null)
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogErrorTitle"),
                    StringProvider.LoadString(completion),
                    StringProvider.GetErrorMessageFromResult(e.SV2Result),
                    UIHelper.ImageSourceWarning,
                    Application.Current.MainWindow);
            }
            else
            {
                MainWindow.ShowModalDialog(
                    new MultipleProgressMonitorView(
                        new MultipleProgressMonitorViewModel(e.CompletionInfoByTasks,
                            StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                            false,
                            false),
                        Application.Current.MainWindow));

                viewModel.ResetBaseline();
            }
        }

        private void OnCredentialsRequested(object sender, CredentialsRequestedEventArgs e)
        {
            // The domain name is filled in before the modal password window edits the view model
            // carried by the event, so the window opens with that domain already set.
            e.ViewModel.DomainName = GetUserNameHelper.GetDomainName();

            MainWindow.ShowModalDialog(new Sv2PasswordWindow(e.ViewModel, Application.Current.MainWindow));
        }

        private void OnNotifySettingsChanged(object sender, EventArgs e)
        {
            // Label slides in to indicate settings have changed
            panelNotifySettingsChanges.Visibility = Visibility.Visible;

            // The timer's tick collapses the panel again and stops the timer, so the notice stays
            // up for about two seconds.
            settingsChangedTimer.Start();
        }

        private void OnPromptSettingsChanged(object sender, EventArgs e)
        {
            // Unlike the passive notice, this opens a popup whose import and discard buttons are
            // handled by ExternalButtonChangesHandler.
            externalChangesPopup.IsOpen = true;
        }

        /// <summary>
        /// Attaches this view's handlers when the control becomes visible and detaches them when it
        /// is hidden, so view model events reach only a displayed view. DataContext must be an
        /// Sv2EncoderSettingsViewModel, and an Sv2MultiEncoderSettingsViewModel when IsMultiUnit is
        /// set, because both casts are used without null checks. Whichever branch runs,
        /// UpdateListViewSelection at the end brings the section list back in line with the visible
        /// panel.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Sv2EncoderSettingsViewModel viewModel = DataContext as Sv2EncoderSettingsViewModel;

            if ((bool)e.NewValue)
            {
                // Each subscription made in this branch has a matching removal in the hidden
                // branch. Adding one without the other would attach the handler again each time
                // the view is shown.
                viewModel.CredentialsRequested += OnCredentialsRequested;

                if (IsMultiUnit)
                {
                    Sv2MultiEncoderSettingsViewModel multiVM
                        = viewModel as Sv2MultiEncoderSettingsViewModel;
                    // In the multi-unit view, all units are synchronized before the apply and
                    // error handlers are attached.
                    multiVM.SynchronizeAll();

                    multiVM.MultiApplyBegins += MultiApplyBeginsHandler;
                    multiVM.MultiApplyEnds += MultiApplyEndsHandler;
                    multiVM.MultiUnitRecordingSettingsError += MultiUnitRecordingSettingsErrorHandler;

                    UpdateEnableState = true;
                }
                else
                {
                    // Single-unit handlers are attached before Synchronize, so any events raised
                    // during that call already reach this view.
                    viewModel.ApplyBegins += ApplyBeginsHandler;
                    viewModel.ApplyEnds += ApplyEndsHandler;
                    viewModel.NotifyExternalSettingsChanged += OnNotifySettingsChanged;
                    viewModel.PromptExternalSettingsChanged += OnPromptSettingsChanged;

                    viewModel.Synchronize();
                }

                ListViewItem lvi = settingsList.SelectedItem as ListViewItem;
                // The second test short-circuits, so lvi is used only when an item is selected.
                // For example, if the view is shown again with RS232 still selected on a unit that
                // is not an appliance, the selection moves to Processing, because the RS232 panel
                // would otherwise stay collapsed.
                if (settingsList.SelectedItem == null || (lvi.Name == "rs232Item" && !viewModel.IsAppliance))
                {
                    // Default to Processing if nothing is selected or for RS232 when our device is not an appliance
                    var processingItem = settingsList.Items
                        .Cast<ListViewItem>()
                        .Where(item => item.Name == "processingItem")
                        .FirstOrDefault();

                    settingsList.SelectedItem = processingItem;
                    // Setting SelectedItem alone does not switch panels, so the handler used for
                    // clicks and key presses is called to update panel visibility.
                    ListViewItem_KeyDownAndMouseDownHandler(processingItem);
                }
            }
            else
            {
                // Stopped so that a pending tick does not fire after the view is hidden.
                settingsChangedTimer.Stop();

                if (IsMultiUnit)
                {
                    Sv2MultiEncoderSettingsViewModel multiVM
                        = viewModel as Sv2MultiEncoderSettingsViewModel;
                    // The multi-unit view model is deactivated before its handlers are removed.
                    multiVM.DeactivateViewModel();

                    viewModel.CredentialsRequested -= OnCredentialsRequested;

                    multiVM.MultiApplyBegins -= MultiApplyBeginsHandler;
                    multiVM.MultiApplyEnds -= MultiApplyEndsHandler;
                    multiVM.MultiUnitRecordingSettingsError -= MultiUnitRecordingSettingsErrorHandler;

                    UpdateEnableState = false;
                }
                else
                {
                    // The single-unit view model is reset before its handlers are removed.
                    viewModel.Reset();

                    viewModel.CredentialsRequested -= OnCredentialsRequested;
                    viewModel.ApplyBegins -= ApplyBeginsHandler;
                    viewModel.ApplyEnds -= ApplyEndsHandler;
                    viewModel.NotifyExternalSettingsChanged -= OnNotifySettingsChanged;
                    viewModel.PromptExternalSettingsChanged -= OnPromptSettingsChanged;

                    // ApplyEndsHandler is no longer attached, so a splash shown by
                    // ApplyBeginsHandler for an apply that is still running is closed here
                    // instead.
                    SplashScreenControl.Close();
                }
            }

            UpdateListViewSelection();
        }

        private void MultiUnitRecordingSettingsErrorHandler(object sender,
            MultiUnitMasterRecordingSettingsErrorEventArgs e)
        {
            // Builds one message from the two flags. When both are set, a blank line separates the
            // removed-storage text from the missing-credentials text. Nothing is shown when
            // neither flag is set.
            if (e.ExternalStorageRemovedFromMaster || e.RecordingDestinationMissingCredentials)
            {
                var msgBuilder = new StringBuilder();

                if (e.ExternalStorageRemovedFromMaster)
                {
                    msgBuilder.AppendLine(StringProvider.LoadString("MultiUnit_RecordingDestination_RemovedExternalStorage"));
                    msgBuilder.AppendLine();
                }
                if (e.RecordingDestinationMissingCredentials)
                {
                    msgBuilder.AppendLine(StringProvider.LoadString("MultiUnit_RecordingDestination_MissingCredentials"));
                }

                UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                    StringProvider.LoadString("MultiUnit_RecordingDestination_Invalid"),
                    msgBuilder.ToString(),
                    null,
                    Application.Current.MainWindow);
            }
        }

        private void ListViewItem_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left click on a ListViewItem switches panels. Any other button, or a sender
            // that is not a ListViewItem, is marked handled at this preview stage so the list does
            // not act on it.
            if (sender is ListViewItem item &&
                e.ChangedButton == MouseButton.Left)
            {
                ListViewItem_KeyDownAndMouseDownHandler(sender);
            }
            else
            {
                e.Handled = true;
            }
        }

        private void ListViewItem_KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Enter and Space give keyboard users the same panel switching as a left click.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                ListViewItem_KeyDownAndMouseDownHandler(sender);
            }
        }

        /// <summary>
        /// Shows the panel named after the list item and collapses the others. RS232 is shown only
        /// for an appliance, so choosing it on any other unit leaves every panel collapsed. A
        /// sender that is not a ListViewItem changes nothing.
        /// </summary>
        private void ListViewItem_KeyDownAndMouseDownHandler(object sender)
        {
            ListViewItem lvi = sender as ListViewItem;
            Sv2EncoderSettingsViewModel viewModel = DataContext as Sv2EncoderSettingsViewModel;
            if (lvi != null)
            {
                processingPanel.Visibility = lvi.Name == "processingItem" ? Visibility.Visible : Visibility.Collapsed;
                networkPanel.Visibility = lvi.Name == "networkItem" ? Visibility.Visible : Visibility.Collapsed;
                rs232Panel.Visibility = lvi.Name == "rs232Item" && viewModel.IsAppliance
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                dateTimePanel.Visibility = lvi.Name == "dateTimeItem" ? Visibility.Visible : Visibility.Collapsed;
                otherPanel.Visibility = lvi.Name == "otherItem" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Maps the visible panel back to its list item. Panels are checked in a fixed order, so
        /// the first visible one wins; when none is visible, the selection is left unchanged.
        /// </summary>
        private void UpdateListViewSelection()
        {
            if (processingPanel.Visibility == Visibility.Visible)
            {
                settingsList.SelectedItem = processingItem;
            }
            else if (networkPanel.Visibility == Visibility.Visible)
            {
                settingsList.SelectedItem = networkItem;
            }
            else if (rs232Panel.Visibility == Visibility.Visible)
            {
                settingsList.SelectedItem = rs232Item;
            }
            else if (dateTimePanel.Visibility == Visibility.Visible)
            {
                settingsList.SelectedItem = dateTimeItem;
            }
            else if (otherPanel.Visibility == Visibility.Visible)
            {
                settingsList.SelectedItem = otherItem;
            }
        }

        /// <summary>
        /// Handles the spin itself instead of letting the editor apply its own step.
        /// OnFrameSizeSpin computes an aligned width, which is written to the view model;
        /// UpdateTarget reads it back into the editor, and Handled stops the default spin.
        /// </summary>
        private void OnProcessorFrameSizeWidthSpin(object sender, SpinEventArgs e)
        {
            var spinEdit = sender as SpinEdit;
            var processorVM = spinEdit.DataContext as Sv2ProcessorViewModel;

            processorVM.FrameSize.Width = OnFrameSizeSpin(
                spinEdit,
                (int)processorVM.MinFrameSize,
                (int)processorVM.MaxFrameSize,
                (int)processorVM.FrameWidthIncrement,
                e.IsSpinUp);
            // Pushes the view model's new width back into the editor's value, so the display shows
            // the snapped number.
            spinEdit.GetBindingExpression(SpinEdit.ValueProperty).UpdateTarget();

            e.Handled = true;
        }

        /// <summary>
        /// Same flow as the processor width spin, but with the encoder's limits and width
        /// increment.
        /// </summary>
        private void OnEncoderFrameSizeWidthSpin(object sender, SpinEventArgs e)
        {
            var spinEdit = sender as SpinEdit;
            var encoderVM = spinEdit.DataContext as Sv2EncoderViewModel;

            encoderVM.FrameSize.Width = OnFrameSizeSpin(
                spinEdit,
                (int)encoderVM.MinFrameSize,
                (int)encoderVM.MaxFrameSize,
                (int)encoderVM.FrameWidthIncrement,
                e.IsSpinUp);
            spinEdit.GetBindingExpression(SpinEdit.ValueProperty).UpdateTarget();

            e.Handled = true;
        }

        /// <summary>
        /// Steps a frame dimension to a neighbouring multiple of granularity. The text is parsed in
        /// the current culture, rounded down to a multiple, moved one step up or down and clamped
        /// to [min, max]. For example, with granularity 16, min 64 and max 1920, "1283" becomes
        /// 1280, then 1296 on spin up or 1264 on spin down. Unparsable text returns min.
        /// Granularity must be non-zero, since the remainder by zero throws.
        /// </summary>
        private int OnFrameSizeSpin(
            SpinEdit spinEdit,
            int min,
            int max,
            int granularity,
            bool isSpinUp)
        {
            int newValue;
            int newSize = min;
            if (int.TryParse(
                    spinEdit.DisplayText,
                    NumberStyles.Number,
                    CultureInfo.CurrentCulture.NumberFormat,
                    out newValue))
            {
                // Unaligned text is snapped down first, so spinning down from 1283 lands on 1264,
                // one full step below the aligned 1280.
                newSize = newValue - (newValue % granularity);

                newSize += isSpinUp
                    ? granularity
                    : -granularity;

                // The clamp takes precedence over alignment. If max is not a multiple of
                // granularity, spinning up near the top returns max unaligned: with max 1900 and
                // step 16, 1904 becomes 1900.
                newSize = Math.Max(Math.Min(newSize, max), min);
            }

            return newSize;
        }

        /// <summary>
        /// Height version of the processor width spin, stepping by FrameHeightIncrement.
        /// </summary>
        private void OnProcessorFrameSizeHeightSpin(object sender, SpinEventArgs e)
        {
            var spinEdit = sender as SpinEdit;
            var processorVM = spinEdit.DataContext as Sv2ProcessorViewModel;

            processorVM.FrameSize.Height = OnFrameSizeSpin(
                spinEdit,
                (int)processorVM.MinFrameSize,
                (int)processorVM.MaxFrameSize,
                (int)processorVM.FrameHeightIncrement,
                e.IsSpinUp);
            spinEdit.GetBindingExpression(SpinEdit.ValueProperty).UpdateTarget();

            e.Handled = true;
        }

        /// <summary>
        /// Height version of the encoder width spin, stepping by the encoder's
        /// FrameHeightIncrement.
        /// </summary>
        private void OnEncoderFrameSizeHeightSpin(object sender, SpinEventArgs e)
        {
            var spinEdit = sender as SpinEdit;
            var encoderVM = spinEdit.DataContext as Sv2EncoderViewModel;

            encoderVM.FrameSize.Height = OnFrameSizeSpin(
                spinEdit,
                (int)encoderVM.MinFrameSize,
                (int)encoderVM.MaxFrameSize,
                (int)encoderVM.FrameHeightIncrement,
                e.IsSpinUp);
            spinEdit.GetBindingExpression(SpinEdit.ValueProperty).UpdateTarget();

            e.Handled = true;
        }

        /// <summary>
        /// Uses the same snap, step and clamp as OnFrameSizeSpin, applied to the streamer's base
        /// port with StreamingBasePortGranularity. For example, with granularity 2 and limits of,
        /// say, 1024 and 65534, the text "5005" snaps to 5004 and then spins to 5006 or 5002.
        /// Unparsable text sets the minimum base port.
        /// </summary>
        private void OnBasePortSpin(object sender, SpinEventArgs e)
        {
            var spinEdit = sender as SpinEdit;
            var streamerVM = spinEdit.DataContext as Sv2StreamerBaseViewModel;

            int newValue;
            int newBasePort = streamerVM.MinStreamingBasePort;
            if (int.TryParse(
                spinEdit.DisplayText,
                NumberStyles.Number,
                CultureInfo.CurrentCulture.NumberFormat,
                out newValue))
            {
                int basePortGranularity = streamerVM.StreamingBasePortGranularity;
                newBasePort = newValue - (newValue % basePortGranularity);
                newBasePort += e.IsSpinUp ? basePortGranularity : -basePortGranularity;
                newBasePort = Math.Max(Math.Min(newBasePort, streamerVM.MaxStreamingBasePort), streamerVM.MinStreamingBasePort);
            }

            streamerVM.BasePort = newBasePort;
            spinEdit.GetBindingExpression(SpinEdit.ValueProperty).UpdateTarget();

            e.Handled = true;
        }

        /// <summary>
        /// Steps the RTSP port by one. A result at or below StdRTSPPort, or below MinRTSPPort on
        /// spin down, becomes StdRTSPPort; other results are clamped to [MinRTSPPort, MaxRTSPPort].
        /// With, say, StdRTSPPort 554 and MinRTSPPort 1024: spinning down from 1024 gives 1023,
        /// which becomes 554; spinning up from 554 gives 555, which is clamped up to 1024.
        /// Unparsable text sets MinRTSPPort.
        /// </summary>
        private void OnRTSPPortSpin(object sender, SpinEventArgs e)
        {
            var spinEdit = sender as SpinEdit;
            var streamerVM = spinEdit.DataContext as Sv2StreamerRTSPViewModel;

            int newValue;
            int newRTSPPort = streamerVM.MinRTSPPort;
            if (int.TryParse(
                spinEdit.DisplayText,
                NumberStyles.Number,
                CultureInfo.CurrentCulture.NumberFormat,
                out newValue))
            {
                newRTSPPort = newValue + (e.IsSpinUp ? 1 : -1);
                // Avoid a conflict with the default RTSP port by jumping to the next port
                if (newRTSPPort <= streamerVM.StdRTSPPort ||
                    (!e.IsSpinUp && newRTSPPort <= (streamerVM.MinRTSPPort - 1)))
                {
                    newRTSPPort = streamerVM.StdRTSPPort;
                }
                else
                {
                    newRTSPPort = Math.Max(Math.Min(newRTSPPort, streamerVM.MaxRTSPPort), streamerVM.MinRTSPPort);
                }
            }

            streamerVM.RTSPPort = newRTSPPort;
            spinEdit.GetBindingExpression(SpinEdit.ValueProperty).UpdateTarget();

            e.Handled = true;
        }

        /// <summary>
        /// Processors are direct items of processorItemsControl, so the new processor's container
        /// is taken straight from that control's generator rather than through
        /// FindVisualItemInContainer.
        /// </summary>
        private void ProcessorAddButtonClickHandler(object sender, RoutedEventArgs e)
        {
            var parentVM = DataContext as Sv2EncoderSettingsViewModel;
            Sv2ProcessorViewModel added = parentVM.Pipeline.AddProcessor();
            added.IsSelected = true;

            // Ensure newly-added module is visible
            var lastContainer = processorItemsControl.ItemContainerGenerator.ContainerFromItem(added) as ContentPresenter;
            lastContainer.BringIntoView();

            e.Handled = true;
        }

        private void ProcessorDeleteButtonClickHandler(object sender, RoutedEventArgs e)
        {
            // The delete button's own DataContext is the module to remove, so no lookup through
            // the list is needed. The encoder, protocol and recorder delete handlers use the same
            // pattern.
            var vm = (Sv2ProcessorViewModel)((FrameworkElement)e.OriginalSource).DataContext;
            vm.RemoveSelf();

            e.Handled = true;
        }

        /// <summary>
        /// Opens the encoder choice popup next to the clicked add button, found among the children
        /// of the button's visual parent. Any ListView inside the popup has its selection cleared,
        /// so the same provider can be picked again and still raise SelectionChanged. Every popup
        /// among those children is opened in turn, and the last one becomes activePopup.
        /// </summary>
        private void EncoderAddButtonClickHandler(object sender, RoutedEventArgs e)
        {
            DependencyObject depObj = e.OriginalSource as DependencyObject;
            DependencyObject parent = VisualTreeHelper.GetParent(depObj);
            int children = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < children; i++)
            {
                var popup = VisualTreeHelper.GetChild(parent, i) as Popup;
                if (popup != null)
                {
                    if (popup.Child != null)
                    {
                        int childrenChildren = VisualTreeHelper.GetChildrenCount(popup.Child);
                        for (int j = 0; j < childrenChildren; j++)
                        {
                            var lv = VisualTreeHelper.GetChild(popup.Child, j) as ListView;
                            if (lv != null)
                            {
                                // The selection is cleared before IsOpen is set, so a
                                // SelectionChanged raised here hits the early return in the
                                // selection handler while activePopup is null or closed.
                                lv.SelectedItem = null;
                            }
                        }
                    }

                    popup.PlacementTarget = depObj as UIElement;
                    popup.IsOpen = true;
                    activePopup = popup;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Adds an encoder for the provider picked in the popup to the processor in the event
        /// source's DataContext. Handled is set at once so outer selectors' handlers do not also
        /// react. Provider info is built from the chosen CDN provider and the persisted user info,
        /// but with HDCP enabled the encoder is added with no provider info. The new encoder is
        /// selected, scrolled into view when its container is found, and the popup is closed.
        /// </summary>
        private void EncoderListViewSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;

            // Selection changes that are not a pick from an open popup are ignored, including the
            // clearing done when the popup opens.
            if (activePopup == null ||
                !activePopup.IsOpen)
            {
                return;
            }

            var lv = sender as ListView;
            CdnProviders cp = CdnProviders.Cdn_Undefined;
            if (lv != null)
            {
                cp = (CdnProviders)lv.SelectedItem;
            }

            // IUserPersistedInfoController is resolved from the application's Autofac container on
            // each pick.
            var userInfoSerializer = AppCommon.IoCContainer.Container.Resolve<IUserPersistedInfoController>();
            var newProviderInfo = ContentDeliveryProviderTargetInfo.BuildProviderInfo(cp, userInfoSerializer);
            var parentVM = DataContext as Sv2EncoderSettingsViewModel;
            if (parentVM.EnableHDCP)
            {
                newProviderInfo = null;
            }

            Sv2EncoderViewModel encoderVM
                = ((Sv2ProcessorViewModel)((FrameworkElement)e.OriginalSource).DataContext).AddEncoder(newProviderInfo);
            encoderVM.IsSelected = true;

            // The encoder sits in an encoderItemsControl nested inside a processor's container, so
            // the search starts at processorItemsControl and tries each nested list.
            var lastContainer = FindVisualItemInContainer(processorItemsControl, "encoderItemsControl", encoderVM);
            if (lastContainer != null)
            {
                lastContainer.BringIntoView();
            }

            if (activePopup != null)
            {
                activePopup.IsOpen = false;
                activePopup = null;
            }
        }

        private void EncoderDeleteButtonClickHandler(object sender, RoutedEventArgs e)
        {
            var vm = (Sv2EncoderViewModel)((FrameworkElement)e.OriginalSource).DataContext;
            vm.RemoveSelf();

            e.Handled = true;
        }

        /// <summary>
        /// With exactly one unused protocol, the streamer is added at once with a
        /// CustomStreamerTargetInfo built from null. With zero or several, the protocol popup next
        /// to the button is opened as in EncoderAddButtonClickHandler, and
        /// ProtocolListViewSelectionChangedHandler handles the pick. UnusedProtocols may already
        /// have been trimmed by OnUnusedProtocolsStackPanelLoaded when HDCP is on.
        /// </summary>
        private void ProtocolAddButtonClickHandler(object sender, RoutedEventArgs e)
        {
            var encoderVM = (Sv2EncoderViewModel)((FrameworkElement)e.OriginalSource).DataContext;
            // If only one possible module, there's no need to show the choices
            if (encoderVM.UnusedProtocols.Count == 1)
            {
                Sv2StreamerBaseViewModel added = encoderVM.AddStreamer(encoderVM.UnusedProtocols[0], new CustomStreamerTargetInfo(null));
                added.IsSelected = true;

                var lastContainer = FindVisualItemInContainer(processorItemsControl, "protocolItemsControl", added);
                if (lastContainer != null)
                {
                    lastContainer.BringIntoView();
                }
            }
            else
            {
                DependencyObject depObj = e.OriginalSource as DependencyObject;
                DependencyObject parent = VisualTreeHelper.GetParent(depObj);
                int children = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < children; i++)
                {
                    var popup = VisualTreeHelper.GetChild(parent, i) as Popup;
                    if (popup != null)
                    {
                        if (popup.Child != null)
                        {
                            int childrenChildren = VisualTreeHelper.GetChildrenCount(popup.Child);
                            for (int j = 0; j < childrenChildren; j++)
                            {
                                var lv = VisualTreeHelper.GetChild(popup.Child, j) as ListView;
                                if (lv != null)
                                {
                                    lv.SelectedItem = null;
                                }
                            }
                        }

                        popup.PlacementTarget = depObj as UIElement;
                        popup.IsOpen = true;
                        activePopup = popup;
                    }
                }
            }

            e.Handled = true;
        }

        private void ProtocolDeleteButtonClickHandler(object sender, RoutedEventArgs e)
        {
            var vm = (Sv2StreamerBaseViewModel)((FrameworkElement)e.OriginalSource).DataContext;
            vm.RemoveSelf();

            e.Handled = true;
        }

        /// <summary>
        /// Adds a streamer for the single picked protocol and passes the persisted user info into
        /// its CustomStreamerTargetInfo, whereas the one-protocol shortcut passes null. A change
        /// with no added item while the popup is open adds nothing but still closes the popup.
        /// </summary>
        private void ProtocolListViewSelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;

            if (activePopup == null ||
                !activePopup.IsOpen)
            {
                return;
            }

            var encoderVM = (Sv2EncoderViewModel)((FrameworkElement)e.OriginalSource).DataContext;
            if (e.AddedItems.Count == 1)
            {
                var userInfoSerializer = AppCommon.IoCContainer.Container.Resolve<IUserPersistedInfoController>();
                StreamingProtocol sp = (StreamingProtocol)e.AddedItems[0];
                Sv2StreamerBaseViewModel added = encoderVM.AddStreamer(sp, new CustomStreamerTargetInfo(userInfoSerializer));
                added.IsSelected = true;

                var lastContainer = FindVisualItemInContainer(processorItemsControl, "protocolItemsControl", added);
                if (lastContainer != null)
                {
                    lastContainer.BringIntoView();
                }
            }

            if (activePopup != null)
            {
                activePopup.IsOpen = false;
                activePopup = null;
            }
        }

        /// <summary>
        /// Recorders need no choice, so one is added directly to the encoder in the button's
        /// DataContext, selected, and scrolled into view through its recorderItemsControl.
        /// </summary>
        private void RecorderAddButtonClickHandler(object sender, RoutedEventArgs e)
        {
            Sv2RecorderViewModel added
                = ((Sv2EncoderViewModel)((FrameworkElement)e.OriginalSource).DataContext).AddRecorder();
            added.IsSelected = true;

            var lastContainer = FindVisualItemInContainer(processorItemsControl, "recorderItemsControl", added);
            if (lastContainer != null)
            {
                lastContainer.BringIntoView();
            }
            e.Handled = true;
        }

        private void RecorderDeleteButtonClickHandler(object sender, RoutedEventArgs e)
        {
            var vm = (Sv2RecorderViewModel)((FrameworkElement)e.OriginalSource).DataContext;
            vm.RemoveSelf();

            e.Handled = true;
        }

        /// <summary>
        /// Clicking anywhere inside a module selects it. The source may be a FrameworkElement or a
        /// FrameworkContentElement such as text content, and both carry a DataContext. When that
        /// DataContext is not a module view model, the event is left unhandled so other handlers
        /// still see it.
        /// </summary>
        private void ModuleMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            Sv2ModuleViewModelBase vm = null;
            if (e.OriginalSource is FrameworkElement fe)
            {
                vm = fe.DataContext as Sv2ModuleViewModelBase;
            }
            else if (e.OriginalSource is FrameworkContentElement fce)
            {
                vm = fce.DataContext as Sv2ModuleViewModelBase;
            }

            if (vm != null)
            {
                vm.IsSelected = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each date and time radio button sets one TimeAdjustOperation on the date time view
        /// model; the five handlers differ only in that value.
        /// </summary>
        private void RadioKeepCurrent_Click(object sender, RoutedEventArgs e)
        {
            Sv2EncoderSettingsViewModel settingsVM = DataContext as Sv2EncoderSettingsViewModel;
            settingsVM.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.KeepCurrent;
        }

        private void RadioSystem_Click(object sender, RoutedEventArgs e)
        {
            Sv2EncoderSettingsViewModel settingsVM = DataContext as Sv2EncoderSettingsViewModel;
            settingsVM.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.System;
        }

        private void RadioSpecificTime_Click(object sender, RoutedEventArgs e)
        {
            Sv2EncoderSettingsViewModel settingsVM = DataContext as Sv2EncoderSettingsViewModel;
            settingsVM.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.UserDefined;
        }

        private void RadioNtpEnable_Click(object sender, RoutedEventArgs e)
        {
            Sv2EncoderSettingsViewModel settingsVM = DataContext as Sv2EncoderSettingsViewModel;
            settingsVM.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.EnableNetworkTimeProtocolServer;
        }

        private void RadioNtpDisable_Click(object sender, RoutedEventArgs e)
        {
            Sv2EncoderSettingsViewModel settingsVM = DataContext as Sv2EncoderSettingsViewModel;
            settingsVM.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.DisableNetworkTimeProtocolServer;
        }

        /// <summary>
        /// Starts a download when none is running for this view model and cancels the running one
        /// otherwise. A folder picker chooses the target, and on OK the path goes into LocalPath
        /// and StartDownloadAsync runs. Log is tested before VerificationFile, so a package with
        /// both flags is titled as logs. After a successful download, the user is offered the
        /// chance to open the chosen folder.
        /// </summary>
        private async Task ToggleDownloadAsync(LogFileDownloadViewModel fileDownloadViewModel)
        {
            // Kick off or cancel a log file download
            if (!fileDownloadViewModel.FileTransferInProgress)
            {
                CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                string typeOfLogDownloadRequest = string.Empty;

                if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Log))
                {
                    dlg.Title = StringProvider.LoadString("SelectLogDownloadFolderTitle");
                    typeOfLogDownloadRequest = StringProvider.LoadString("DownloadLogsTitle");
                }
                else if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.VerificationFile))
                {
                    dlg.Title = StringProvider.LoadString("SelectAuditDownloadFolderTitle");
                    typeOfLogDownloadRequest = StringProvider.LoadString("DownloadAuditsTitle");
                }

                dlg.IsFolderPicker = true;
                dlg.InitialDirectory = string.Empty;
                dlg.DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.AllowNonFileSystemItems = false;
                dlg.EnsureFileExists = false;
                dlg.EnsurePathExists = true;

                bool directoryFound = false;
                string downloadFilePath = string.Empty;

                // Cancelling the picker skips the download; directoryFound stays false, so no
                // result dialog follows.
                if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    fileDownloadViewModel.LocalPath = dlg.FileName;
                    try
                    {
                        AggregateResult result = await fileDownloadViewModel.StartDownloadAsync();
                      
                        // Display success or error messages if error isn't Device_Did_Not_Respond
                        if (result.Value != ResultValue.Device_Did_Not_Respond)
                        {
                            // directoryFound records overall success and gates the result dialog
                            // below. A Device_Did_Not_Respond result skips both this and any error
                            // message.
                            directoryFound = result.IsSuccess;
                            // The reported path is the Details of the first result whose Source
                            // contains "package download", or empty when there is no such result.
                            downloadFilePath = result.Results
                                .FirstOrDefault(c => c.Source.Contains("package download"))?.Details ??
                                string.Empty;

                            // Failure is decided by AggregateResult's explicit bool conversion.
                            // AuthenticationFailed gets its own message, and every other failure
                            // gets a generic one.
                            if (!(bool)result)
                            {
                                UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                                    typeOfLogDownloadRequest,
                                    StringProvider.LoadString
                                    (result.Value == ResultValue.AuthenticationFailed
                                        ? "ResultValue_AuthenticationFailed"
                                        : "ResultValue_OperationFailed"),
                                    null,
                                    Application.Current.MainWindow);
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // ignore it as nothing failed but user canceled file download
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // A missing target folder and an inaccessible one each get their own
                        // message. directoryFound stays false, so no folder is opened.
                        UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                            typeOfLogDownloadRequest,
                            StringProvider.LoadString("FolderToDownloadLogsNotFound"),
                            null,
                            Application.Current.MainWindow);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                            typeOfLogDownloadRequest,
                            StringProvider.LoadString("FolderToDownloadLogsAccessException"),
                            null,
                            Application.Current.MainWindow);
                    }
                }

                // Open the explorer window placing the focus on the destination folder.
                if (directoryFound)
                {
                    string dlgTitle = string.Empty;
                    string dlgMessage = string.Empty;

                    if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.Log))
                    {
                        dlgTitle = StringProvider.LoadString("SelectLogDownloadFolderTitle");
                        dlgMessage = string.Format(StringProvider.LoadString("DeviceLogsDownloadedResultFormat"),
                            downloadFilePath + Environment.NewLine);
                    }
                    else if (fileDownloadViewModel.PackageType.HasFlag(LogFileType.VerificationFile))
                    {
                        dlgTitle = StringProvider.LoadString("SelectAuditDownloadFolderTitle");
                        dlgMessage = string.Format(StringProvider.LoadString("DeviceAuditsDownloadedResultFormat"),
                            downloadFilePath + Environment.NewLine);
                    }

                    // When the user chooses to open the file location, Process.Start with the
                    // folder path opens it in the shell.
                    if (UIHelper.ShowSaveFileResultMessage(StringProvider.LoadString("DialogTitle"),
                            dlgTitle, dlgMessage,
                            Application.Current.MainWindow)
                        == MessageWindowResult.OpenFileLocation)
                    {
                        Process.Start(dlg.FileName);
                    }
                }
            }
            else
            {
                // Cancel the download
                fileDownloadViewModel.StopFileTransfer();
            }
        }

        /// <summary>
        /// For a single unit, the download goes through ToggleDownloadAsync on the logs download
        /// view model. For several units, the user picks a folder, InitiateLogsDownload fills
        /// completionByTask with the download tasks, and they are shown in a modal progress
        /// monitor. Both paths first call EnsureCredentialsPresentAsync and stop when it returns
        /// false.
        /// </summary>
        private async void OnDownloadLogsButtonClick(object sender, RoutedEventArgs e)
        {
            if (IsMultiUnit)
            {
                var viewModel = DataContext as Sv2MultiEncoderSettingsViewModel;
                // Handled must be set before the first await. An async void handler returns
                // control to the routed event system at that await, so a later assignment would
                // come too late to stop the routing.
                e.Handled = true;
                if (await viewModel.EnsureCredentialsPresentAsync())
                {
                    var dialog = new CommonOpenFileDialog();
                    dialog.IsFolderPicker = true;
                    if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                    {
                        if (Directory.Exists(dialog.FileName))
                        {
                            var completionByTask = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
                            viewModel.InitiateLogsDownload(dialog.FileName, completionByTask, "logs");
                            MainWindow.ShowModalDialog(
                                new MultipleProgressMonitorView(
                                    new MultipleProgressMonitorViewModel(completionByTask,
                                    StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                                    true,
                                    false),
                                    Application.Current.MainWindow));
                        }
                        else
                        {
                            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                                StringProvider.LoadString("DownloadLogsTitle"),
                                StringProvider.LoadString("FolderToDownloadLogsNotFound"),
                                null,
                                Application.Current.MainWindow);
                        }

                        // The folder is opened after the progress dialog closes, whatever the
                        // download outcome, as long as the folder still exists.
                        if (Directory.Exists(dialog.FileName))
                        {
                            Process.Start(dialog.FileName);
                        }
                    }
                }
            }
            else
            {
                var viewModel = DataContext as Sv2EncoderSettingsViewModel;
                e.Handled = true;
                if (await viewModel.EnsureCredentialsPresentAsync())
                {
                    await ToggleDownloadAsync(viewModel.LogsFileDownloadViewModel);
                }
            }
        }

        /// <summary>
        /// After checking credentials and getting a Yes to the confirmation, deletes the device log
        /// files. With several units, each accessible unit gets its own background task, shown per
        /// device in a progress monitor; units whose Accessibility is not Accessible are skipped. A
        /// single unit is handled inline and its outcome shown in one message.
        /// </summary>
        private async void OnEraseLogsButtonClick(object sender, RoutedEventArgs e)
        {
            if (IsMultiUnit)
            {
                var viewModel = DataContext as Sv2MultiEncoderSettingsViewModel;
                if (await viewModel.EnsureCredentialsPresentAsync()
                    && UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                            StringProvider.LoadString("EraseLogs_Title"),
                            StringProvider.LoadString("EraseLogs_ConfirmMultipleDevicesFormat"),
                            null,
                            Application.Current.MainWindow,
                            yesNo: true)
                    == MessageWindowResult.Yes)
                {
                    var completionByTask = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
                    foreach (Sv2EncoderSettingsViewModel item in viewModel.Units)
                    {
                        if (item.Accessibility == Accessibility.Accessible)
                        {
                            // Each task turns every exception into a Result, so the progress
                            // monitor always receives a TaskCompletionInfo. HTTP 401 or 403 maps
                            // to WebServiceCallUnauthenticated and 408 to WebServiceCallTimeout.
                            // Other HTTP errors and failures with no response map to
                            // WebServiceCallFailed, and any other exception to
                            // Unexpected_Exception.
                            Task<TaskCompletionInfo> task = Task.Run(async () =>
                            {
                                Result result = null;
                                try
                                {
                                    // The lambda runs on a thread-pool thread; it reads only the
                                    // captured unit's Uuid and Uri and touches no control.
                                    result = await UnitAccess.Instance.SV2Controller.
                                        DeleteLogFilesAsync(item.Uuid, item.Uri, LogFileType.Log);
                                }
                                catch (WebException wx)
                                {
                                    var errorResponse = wx.Response as HttpWebResponse;
                                    if (errorResponse != null)
                                    {
                                        if (errorResponse.StatusCode == HttpStatusCode.Unauthorized
                                            || errorResponse.StatusCode == HttpStatusCode.Forbidden)
                                        {
                                            result = new Result(
                                                ResultValue.WebServiceCallUnauthenticated,
                                                nameof(OnEraseLogsButtonClick),
                                                wx.ToString());
                                        }
                                        else if (errorResponse.StatusCode == HttpStatusCode.RequestTimeout)
                                        {
                                            result = new Result(
                                                ResultValue.WebServiceCallTimeout,
                                                nameof(OnEraseLogsButtonClick),
                                                wx.ToString());
                                        }
                                        else
                                        {
                                            result = new Result(
                                                ResultValue.WebServiceCallFailed,
                                                nameof(OnEraseLogsButtonClick),
                                                wx.ToString());
                                        }
                                    }
                                    else
                                    {
                                        result = new Result(
                                            ResultValue.WebServiceCallFailed,
                                            nameof(OnEraseLogsButtonClick),
                                            wx.ToString());
                                    }
                                }
                                catch (ServiceStack.WebServiceException wsx)
                                {
                                    // ServiceStack reports the status as an int, so it is compared
                                    // with cast HttpStatusCode values; only 401 and 403 count as
                                    // authentication failures.
                                    if (wsx.StatusCode == (int)HttpStatusCode.Unauthorized
                                        || wsx.StatusCode == (int)HttpStatusCode.Forbidden)
                                    {
                                        result = new AggregateResult(
                                            ResultValue.WebServiceCallUnauthenticated,
                                            nameof(OnEraseLogsButtonClick),
                                            wsx.ToString());
                                    }
                                    else
                                    {
                                        result = new AggregateResult(
                                            ResultValue.WebServiceCallFailed,
                                            nameof(OnEraseLogsButtonClick),
                                            wsx.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    result = new Result(
                                        ResultValue.Unexpected_Exception,
                                        nameof(OnEraseLogsButtonClick),
                                        ex.ToString());
                                }

                                // IsSuccess and Details are copied from whichever Result the call
                                // or a catch block produced.
                                return new TaskCompletionInfo()
                                {
                                    IsSuccess = result.IsSuccess,
                                    Details = result.Details,
                                };
                            });

                            // The dictionary maps each running task to the unit's friendly name,
                            // which the progress list shows.
                            completionByTask.Add(task, new TaskInfo(item.FriendlyName));
                        }
                    }

                    // The progress monitor is shown after a task has been started for every
                    // accessible unit.
                    MainWindow.ShowModalDialog(
                        new MultipleProgressMonitorView(
                            new MultipleProgressMonitorViewModel(completionByTask,
                            StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                            true,
                            false),
                            Application.Current.MainWindow));
                }
                e.Handled = true;
            }
            else
            {
                var viewModel = DataContext as Sv2EncoderSettingsViewModel;
                if (await viewModel.EnsureCredentialsPresentAsync()
                    && UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                            StringProvider.LoadString("EraseLogs_Title"),
                            StringProvider.LoadString("EraseLogs_ConfirmOneDeviceFormat"),
                            null,
                            Application.Current.MainWindow,
                            yesNo: true)
                    == MessageWindowResult.Yes)
                {
                    e.Handled = true;
                    // Starts as the failure text and is replaced only by a successful result, so
                    // each of the exceptions caught below ends in the failure message.
                    string completion = StringProvider.LoadString("ResultValue_OperationFailed");
                    try
                    {
                        Result result = await UnitAccess.Instance.SV2Controller.
                            DeleteLogFilesAsync(viewModel.Uuid, viewModel.Uri, LogFileType.Log);

                        if (result.IsSuccess)
                        {
                            completion = StringProvider.LoadString("ResultValue_Success");
                        }
                    }
                    catch (IOException iox)
                    {
                        var lastResult = new Result(ResultValue.Unexpected_Exception,
                            nameof(OnEraseLogsButtonClick),
                            iox.ToString());
                    }
                    catch (UnauthorizedAccessException uax)
                    {
                        var lastResult = new Result(ResultValue.Unexpected_Exception,
                            nameof(OnEraseLogsButtonClick),
                            uax.ToString());
                    }
                    catch (SecurityException sx)
                    {
                        var lastResult = new Result(ResultValue.AuthenticationFailed,
                            nameof(OnEraseLogsButtonClick),
                            sx.ToString());
                    }
                    catch (WebException wx)
                    {
                        var errorResponse = wx.Response as HttpWebResponse;
                        if (errorResponse != null)
                        {
                            if (errorResponse.StatusCode == HttpStatusCode.Unauthorized
                                || errorResponse.StatusCode == HttpStatusCode.Forbidden)
                            {
                                var lastResult = new AggregateResult(ResultValue.AuthenticationFailed,
                                    nameof(OnEraseLogsButtonClick),
                                    wx.ToString());
                            }
                            else if (errorResponse.StatusCode == HttpStatusCode.RequestTimeout)
                            {
                                var lastResult = new Result(ResultValue.WebServiceCallTimeout,
                                    nameof(OnEraseLogsButtonClick),
                                    wx.ToString());
                            }
                            else
                            {
                                var lastResult = new AggregateResult(ResultValue.WebServiceCallFailed,
                                    nameof(OnEraseLogsButtonClick),
                                    wx.ToString());
                            }
                        }
                        else
                        {
                            var lastResult = new AggregateResult(ResultValue.WebServiceCallFailed,
                                nameof(OnEraseLogsButtonClick),
                                wx.ToString());
                        }
                    }
                    catch (ServiceStack.WebServiceException wsx)
                    {
                        if (wsx.StatusCode == (int)HttpStatusCode.Unauthorized
                            || wsx.StatusCode == (int)HttpStatusCode.Forbidden)
                        {
                            var lastResult = new Result(ResultValue.AuthenticationFailed,
                                nameof(OnEraseLogsButtonClick),
                                wsx.ToString());
                        }
                        else
                        {
                            var lastResult = new Result(ResultValue.WebServiceCallFailed,
                                nameof(OnEraseLogsButtonClick),
                                wsx.ToString());
                        }
                    }

                    UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                        StringProvider.LoadString("EraseLogs_Title"),
                        completion,
                        null,
                        Application.Current.MainWindow);
                }
            }
        }

        /// <summary>
        /// Asks for the audit password first and stops unless that dialog is confirmed. For several
        /// units, an existing chosen folder and the password are passed to DownloadAuditsAsync,
        /// which fills completionByTask for the progress monitor; a missing folder shows an error.
        /// For one unit, the password is set on the audits download view model before
        /// ToggleDownloadAsync runs.
        /// </summary>
        private async void OnDownloadAuditsButtonClick(object sender, RoutedEventArgs e)
        {
            // Prompt for the audit authentication password
            string auditPassword;
            var viewModel = new AuditLogPasswordEditorViewModel();
            var authenticationEditor = new AuditCredentialsListEditorWindows(viewModel)
            { Owner = Application.Current.MainWindow };

            if (authenticationEditor.ShowDialog() == true)
            {
                // ShowDialog returns a nullable bool, so only an explicit true counts as
                // confirmation.
                auditPassword = viewModel.Password;
            }
            else
            {
                return;
            }

            if (IsMultiUnit)
            {
                var multiUnitVM = DataContext as Sv2MultiEncoderSettingsViewModel;
                var operationPerformedWithoutError = true;

                var auditLogsDir = new CommonOpenFileDialog();
                auditLogsDir.IsFolderPicker = true;
                if (auditLogsDir.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    if (Directory.Exists(auditLogsDir.FileName))
                    {
                        var completionByTask = new Dictionary<Task<TaskCompletionInfo>, TaskInfo>();
                        multiUnitVM.DownloadAuditsAsync(auditLogsDir.FileName, auditPassword, completionByTask, "audits");
                        MainWindow.ShowModalDialog(
                            new MultipleProgressMonitorView(
                                new MultipleProgressMonitorViewModel(completionByTask,
                                StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                                true,
                                false),
                                Application.Current.MainWindow));
                    }
                    else
                    {
                        operationPerformedWithoutError = false;
                        UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                            StringProvider.LoadString("DownloadAuditsTitle"),
                            StringProvider.LoadString("FolderToDownloadLogsNotFound"),
                            null,
                            Application.Current.MainWindow);
                    }

                    // The audit folder is opened after the progress dialog closes whenever the
                    // chosen folder existed.
                    if (operationPerformedWithoutError)
                    {
                        Process.Start(auditLogsDir.FileName);
                    }
                }
                e.Handled = true;
            }
            else
            {
                var settingsViewModel = DataContext as Sv2EncoderSettingsViewModel;
                settingsViewModel.AuditsFileDownloadViewModel.PackageFilePassword = auditPassword;
                e.Handled = true;
                await ToggleDownloadAsync(settingsViewModel.AuditsFileDownloadViewModel);
            }
        }

        // Used for debugging. Sends the entered debug options to the device
        private async void OnEnterDebugControlStringButtonClick(object sender, RoutedEventArgs e)
        {
            // The splash covers the call to the device and is closed once ConfigureDebugOptions
            // completes.
            SplashScreenControl.Show<IndeterminateProgressSplashScreen>();
            var viewModel = DataContext as Sv2EncoderSettingsViewModel;
            // After this replacement, the command holds only letters, digits, underscore, space
            // and hyphen.
            var command = AllowedDebugOptionCharsRegex.Replace(debugControlString.Text, string.Empty);
            await viewModel.ConfigureDebugOptions(command);
            SplashScreenControl.Close();
        }

        /// <summary>
        /// Clicking another unit in the multi-unit list makes it the master whose settings are
        /// edited. Clicks on the current master, or on elements without a settings view model, are
        /// ignored. If there are unsaved multi-unit edits, the user is asked first, and answering
        /// No keeps the current master. The click is handled either way.
        /// </summary>
        private void MultiUnitLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            var multiVM = DataContext as Sv2MultiEncoderSettingsViewModel;

            Sv2EncoderSettingsViewModel clickVM = null;
            if (e.OriginalSource is FrameworkElement fe)
            {
                clickVM = fe.DataContext as Sv2EncoderSettingsViewModel;
            }
            else if (e.OriginalSource is FrameworkContentElement fce)
            {
                clickVM = fce.DataContext as Sv2EncoderSettingsViewModel;
            }

            // Select a different indexed unit from the encoders list
            if (clickVM != null &&
                multiVM != null &&
                clickVM.Uuid != multiVM.Uuid)
            {
                // Ask user if encoders should be updated with edited master encoder settings
                bool updateEncoders = true;
                if (multiVM.IsMultiDirty)
                {
                    string message = string.Format(StringProvider.LoadString("MultiSettings_UpdateMaster"),
                        clickVM.FriendlyName);

                    updateEncoders = UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                            StringProvider.LoadString("MultiUnitSettings_UpdateMaster_Message"),
                            message,
                            null,
                            Application.Current.MainWindow,
                            yesNo: true)
                        == MessageWindowResult.Yes;
                }

                // Update the indexed unit as the new master and restart
                if (updateEncoders)
                {
                    multiVM.UpdateMaster(clickVM.Uuid);
                }

                e.Handled = true;
            }
        }

        private void ConfigurationButtonClick(object sender, RoutedEventArgs e)
        {
            // Opens the configuration popup. Each button below opens a modal dialog built on a new
            // view model over this control's settings view model.
            configurationPopup.IsOpen = true;
        }

        /// <summary>
        /// Captures the current settings with CreateConfigurationToExport(false) as a new
        /// user-defined configuration and opens the create dialog. The user-defined list is
        /// refreshed first, and the names of the existing user-defined configurations are passed to
        /// the dialog along with the view model.
        /// </summary>
        private void ButtonCreateConfigurationClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as Sv2EncoderSettingsViewModel;
            var currentConfiguration = viewModel.CreateConfigurationToExport(false);
            var allConfigurationVM = new Sv2AllExportedConfigurationViewModel(viewModel);
            var createConfigurationVM
                = new Sv2ExportedConfigurationViewModel(
                    currentConfiguration,
                    "User Defined",
                    true,
                    true,
                    true,
                    Sv2ExportedConfigurationInvalidSettings.None,
                    allConfigurationVM.UserDefinedConfigurations);

            var configFileManager = IoCContainer.Container.Resolve<ExportedConfigurationControllerBase>();
            configFileManager.RefreshUserDefined();
            List<string> configurationNames = new List<string>();
            foreach (ExportedConfiguration configurationItem in configFileManager.UserDefined)
            {
                configurationNames.Add(configurationItem.Name);
            }
            MainWindow.ShowModalDialog(new Sv2ConfigurationCreate(createConfigurationVM, configurationNames)
                {Owner = Application.Current.MainWindow});
        }

        private void ButtonSelectConfigurationClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowModalDialog(new Sv2ConfigurationSelect(new Sv2AllExportedConfigurationViewModel(DataContext as Sv2EncoderSettingsViewModel))
                {Owner = Application.Current.MainWindow});
        }

        private void ButtonEditConfigurationClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowModalDialog(new Sv2ConfigurationEdit(new Sv2AllExportedConfigurationViewModel(DataContext as Sv2EncoderSettingsViewModel))
                {Owner = Application.Current.MainWindow});
        }

        private void ButtonImportConfigurationClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowModalDialog(new Sv2ConfigurationImportView(new Sv2ConfigurationImportViewModel(DataContext as Sv2EncoderSettingsViewModel))
                {Owner = Application.Current.MainWindow});
        }

        private void ButtonExportConfigurationClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowModalDialog(new Sv2ConfigurationExportView(new Sv2AllExportedConfigurationViewModel(DataContext as Sv2EncoderSettingsViewModel))
                {Owner = Application.Current.MainWindow});
        }

        /// <summary>
        /// Opens the credentials editor in Create mode. After OK, a recording destination is added
        /// only when exactly one credential was created. If the clicked button belongs to a
        /// recorder module, that recorder switches to the new destination.
        /// </summary>
        private void AddNetworkFolderButtonClick(object sender, RoutedEventArgs e)
        {
            NetworkCredentialsListEditorViewModel target = null;
            var settingsVM = DataContext as Sv2EncoderSettingsViewModel;
            target = settingsVM.NetworkCredentialsListEditorViewModel;
            target.Activate(NetworkCredentialsEditorMode.Create);

            // Prompt for adding network credentials
            bool? result = MainWindow.ShowModalDialog(
                new NetworkCredentialsListEditorWindows(settingsVM)
                    { Owner = Application.Current.MainWindow });

            if (result ?? false)
            {
                if (target.CreatedNetworkCredentialsInfoList.Count == 1)
                {
                    // Create a recorder destination for the newly created network folder
                    Sv2RecorderDestinationViewModel newDestination = null;
                    newDestination = settingsVM.RecorderDestinationsViewModel
                        .AddRecordingDestination(
                            target.CreatedNetworkCredentialsInfoList.First().NetworkPath, true);
                    // Clears WillBeDeleted on the returned destination;
                    // ManageNetworkFolderButtonClick sets this flag for deleted shares.
                    newDestination.WillBeDeleted = false;

                    // Even if focus doesn't change (e.g. user clicked 'Add Network Folder' button
                    // from a disabled configuration), we want the new destination to be the selected item
                    Sv2RecorderViewModel currentVM = (sender as Button)?.DataContext as Sv2RecorderViewModel;
                    if (currentVM != null)
                    {
                        currentVM.CurrentRecordingDestination = newDestination;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the credentials editor in Manage mode. After OK, each credential marked for
        /// deletion is cleared from any recorder currently using it, matching destination Id to the
        /// network path. The destination with that Id is flagged WillBeDeleted, but nothing is
        /// removed from the list here.
        /// </summary>
        private void ManageNetworkFolderButtonClick(object sender, RoutedEventArgs e)
        {
            var encoderVM = DataContext as Sv2EncoderSettingsViewModel;
            NetworkCredentialsListEditorViewModel target = encoderVM.NetworkCredentialsListEditorViewModel;
            target.Activate(NetworkCredentialsEditorMode.Manage);

            // Prompt for editing/deleting network credentials
            bool? result = MainWindow.ShowModalDialog(
                new NetworkCredentialsListEditorWindows(DataContext as Sv2EncoderSettingsViewModel)
                    { Owner = Application.Current.MainWindow });
            if (result == true)
            {
                // Update property states as to whether the network shares have been deleted or not
                var deletedNetworkCredentials = target.NetworkCredentialsInfoList.Where(m => m.IsMarkedForDeletion);
                var destinationList = encoderVM.RecorderDestinationsViewModel.Destinations;
                foreach (var deletionItem in deletedNetworkCredentials)
                {
                    // Unselect if the current destination is a deleted network share
                    foreach (Sv2RecorderViewModel recordingModule in deletionItem.RecorderList)
                    {
                        // The null-conditional leaves recorders without a current destination
                        // untouched.
                        if (recordingModule.CurrentRecordingDestination?.Id ==
                            deletionItem.NetworkPath)
                        {
                            recordingModule.CurrentRecordingDestination = null;
                        }
                    }

                    // Flag the deleted network shares in the destinations list
                    var destinationRecord = destinationList.FirstOrDefault(m => m.Id == deletionItem.NetworkPath);
                    if (destinationRecord != null)
                    {
                        destinationRecord.WillBeDeleted = true;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the date time view model's current time, not the PC clock, cut to the whole minute:
        /// 14:37:52.480 becomes 14:37:00.000. The selected pipeline module must be a recorder,
        /// since the cast result is used without a check. The new DateTime has Kind Unspecified.
        /// </summary>
        private void StartSchedulingRecordingSetTimeNow_Click(object sender, RoutedEventArgs e)
        {
            var settingsVM = DataContext as Sv2EncoderSettingsViewModel;
            Sv2RecorderViewModel recorderVM = settingsVM.Pipeline.SelectedModule as Sv2RecorderViewModel;

            var now = settingsVM.DateTimeViewModel.CurrentDateTime.DateTime;
            recorderVM.StartRecordingTime.DateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, 0);
        }

        /// <summary>
        /// Sets the stop time the same way the start handler sets the start time, cut to the whole
        /// minute.
        /// </summary>
        private void StopSchedulingRecordingSetTimeNow_Click(object sender, RoutedEventArgs e)
        {
            var settingsVM = DataContext as Sv2EncoderSettingsViewModel;
            Sv2RecorderViewModel recorderVM = settingsVM.Pipeline.SelectedModule as Sv2RecorderViewModel;

            var now = settingsVM.DateTimeViewModel.CurrentDateTime.DateTime;
            recorderVM.StopRecordingTime.DateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, 0);
        }

        private void OnCheckBoxChecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When the box is unchecked while visible, clears both DHCP options on LAN1 in the
        /// multi-unit view model. Unchecking a hidden box leaves them as they are.
        /// </summary>
        private void OnCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox?.IsVisible ?? false)
            {
                var viewModel = DataContext as Sv2MultiEncoderSettingsViewModel;
                viewModel.EnableIPv4DhcpOnLan1 = false;
                viewModel.EnableIPv6DhcpOnLan1 = false;
            }
        }

        /// <summary>
        /// When the LAN1 choice changes on a visible combo box, IPv4 DHCP is cleared if the chosen
        /// IpConfig lacks the Dhcpv4 flag, and IPv6 DHCP is cleared if it lacks the StaticIpv6
        /// flag. A selected item that is not an IpConfig becomes null through the as cast and
        /// clears nothing.
        /// </summary>
        private void OnSelectedIndexChangedLan1(object sender, RoutedEventArgs e)
        {
            var comboBox = sender as ComboBoxEdit;
            if (comboBox?.IsVisible == true)
            {
                var viewModel = DataContext as Sv2MultiEncoderSettingsViewModel;
                var networkSetting = comboBox?.SelectedItem as IpConfig?;
                if (networkSetting.HasValue && !networkSetting.Value.HasFlag(IpConfig.Dhcpv4))
                {
                    viewModel.EnableIPv4DhcpOnLan1 = false;
                }
                if (networkSetting.HasValue && !networkSetting.Value.HasFlag(IpConfig.StaticIpv6))
                {
                    viewModel.EnableIPv6DhcpOnLan1 = false;
                }
            }
        }

        /// <summary>
        /// Same rule as OnSelectedIndexChangedLan1, applied to the LAN2 options.
        /// </summary>
        private void OnSelectedIndexChangedLan2(object sender, RoutedEventArgs e)
        {
            var comboBox = sender as ComboBoxEdit;
            if (comboBox?.IsVisible == true)
            {
                var viewModel = DataContext as Sv2MultiEncoderSettingsViewModel;
                var networkSetting = comboBox?.SelectedItem as IpConfig?;
                if (networkSetting.HasValue && !networkSetting.Value.HasFlag(IpConfig.Dhcpv4))
                {
                    viewModel.EnableIPv4DhcpOnLan2 = false;
                }
                if (networkSetting.HasValue && !networkSetting.Value.HasFlag(IpConfig.StaticIpv6))
                {
                    viewModel.EnableIPv6DhcpOnLan2 = false;
                }
            }
        }

        /// <summary>
        /// Leaving the RTMP push location field asks its streamer view model to update the stream
        /// name; other view model types are ignored.
        /// </summary>
        private void OnPushLocationTextEditLostFocus(object sender, RoutedEventArgs e)
        {
            TextEdit textEdit = sender as TextEdit;
            var settingsItem = textEdit?.DataContext as Sv2StreamerRTMPViewModel;

            settingsItem?.UpdateStreamName();
        }

        /// <summary>
        /// Toggles mute on the button's capture view model; a DataContext of another type does
        /// nothing. The next two handlers follow the same pattern.
        /// </summary>
        private void MicrophoneMuteClicked(object sender, RoutedEventArgs e)
        {
            var microphoneVM = (sender as Button).DataContext as Sv2MicrophoneCaptureViewModel;
            if (microphoneVM != null)
            {
                microphoneVM.Mute = !microphoneVM.Mute;
            }
        }

        private void AnalogAudioMuteClicked(object sender, RoutedEventArgs e)
        {
            var analogAudioVM = (sender as Button).DataContext as Sv2AnalogAudioCaptureViewModel;
            if (analogAudioVM != null)
            {
                analogAudioVM.Mute = !analogAudioVM.Mute;
            }
        }

        private void VolumeMuteClicked(object sender, RoutedEventArgs e)
        {
            var headPhoneVM = (sender as Button).DataContext as Sv2HeadphoneViewModel;
            if (headPhoneVM != null)
            {
                headPhoneVM.Mute = !headPhoneVM.Mute;
            }
        }

        private async void EjectUsbClickHandler(object sender, RoutedEventArgs e)
        {
            // Ejects the USB drive in the button's DataContext through the SV2 controller and
            // reports success or failure in a message.
            bool ejected = await StorageProvider.Instance.TryEjectDriveAsync(UnitAccess.Instance.SV2Controller,
                ((DeviceSettingsUsbIdentifierViewModel)((Button)sender).DataContext).Uuid,
                ((DeviceSettingsUsbIdentifierViewModel)((Button)sender).DataContext).Uri);
            if (ejected)
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                     StringProvider.LoadString("ResultValue_Success"),
                     StringProvider.LoadString("DriveEject_Successful"), null,
                     Application.Current.MainWindow);
            }
            else
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                     StringProvider.LoadString("ResultValue_OperationFailed"),
                     StringProvider.LoadString("DriveEject_Failed"), null,
                     Application.Current.MainWindow);
            }

            // Attached devices are rescanned whatever the eject outcome; an ejected drive is dropped.
            // The recorder source passed is null when the pipeline is not a Sv2PipelineLocalViewModel.
            await Sv2EncoderViewModel.ScanAttachDevices(((DataContext as Sv2EncoderSettingsViewModel).RecorderDestinationsViewModel.Pipeline as Sv2PipelineLocalViewModel)?.RecorderSource, (RecorderSource)((DeviceSettingsUsbIdentifierViewModel)((Button)sender).DataContext).FileSystemFolder.Tag,
                ejected ? ((DeviceSettingsUsbIdentifierViewModel)((Button)sender).DataContext).FileSystemFolder.Path : null);
        }

        /// <summary>
        /// Import applies the external changes with true and discard with false, and either button
        /// closes the popup. Any other button only closes it.
        /// </summary>
        private void ExternalButtonChangesHandler(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as Sv2EncoderSettingsViewModel;
            var button = sender as Button;
            if (button != null)
            {
                if (button == buttonImportChanges)
                {
                    viewModel?.UpdateExternalChanges(true);
                }
                else if (button == buttonDiscardChanges)
                {
                    viewModel?.UpdateExternalChanges(false);
                }

                externalChangesPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Any closing of the popup that reaches this handler is treated as a discard.
        /// </summary>
        private void ExternalChangesPopupClosed(object sender, EventArgs e)
        {
            (DataContext as Sv2EncoderSettingsViewModel)?.UpdateExternalChanges(false);
        }

        private void DebugOptionsMouseDown(object sender, RoutedEventArgs e)
        {
            // The sender check limits toggling to a handler attached to a StackPanel.
            if (sender is StackPanel)
            {
                ToggleDebugOptionsExpander();
            }
        }

        private void DebugOptionsKeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Space toggle the expander in the same way as a mouse press.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                if (sender is StackPanel)
                {
                    ToggleDebugOptionsExpander();
                }
            }
        }

        private void ToggleDebugOptionsExpander()
        {
            debugOptionsExpander.IsExpanded = !debugOptionsExpander.IsExpanded;
        }

        /// <summary>
        /// Deletes the live stream of the Wowza streamer in the button's DataContext while a
        /// cancelable progress window is up; the window receives the token source so it can cancel
        /// the request. The window is closed afterwards only if it is still enabled, and a failed
        /// result shows its Details.
        /// </summary>
        private async void DeleteLiveStream(object sender, RoutedEventArgs e)
        {
            Sv2StreamerWowzaViewModel viewModel = (sender as Button)?.DataContext as Sv2StreamerWowzaViewModel;
            CancellationTokenSource cts = new CancellationTokenSource();
            ProgressBarWithCancel splashScreen = new ProgressBarWithCancel(cts);
            splashScreen.Activate();
            var result = await viewModel?.PostDeleteLiveStreamAsync(cts);
            if (splashScreen.IsEnabled)
            {
                splashScreen.Close();
            }
            if (!(bool)result)
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                    StringProvider.LoadString("ResultValue_OperationFailed"), result.Details, null,
                    Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// Creates the live stream and retries while the result is ERR_PROXY. Each attempt has its
        /// own token source, disposed by the using block, and its own cancelable progress window.
        /// On a proxy error, the user edits the proxy in a modal window prefilled with the system
        /// proxy for HostServerUrl. Confirming stores the values and retries; cancelling ends the
        /// loop. A final failure shows the result's Details.
        /// </summary>
        private async void CreateLiveStream(object sender, RoutedEventArgs e)
        {
            bool proxyConfigurationCanceledbyUser = false;
            Result result;
            Sv2StreamerWowzaViewModel viewModel = (sender as Button)?.DataContext as Sv2StreamerWowzaViewModel;
            do
            {
                using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource())
                {
                    ProgressBarWithCancel splashScreen = new ProgressBarWithCancel(cancellationTokenSource);
                    splashScreen.Owner = Application.Current.MainWindow;
                    splashScreen.Show();
                    result = await viewModel?.PostCreateLiveStreamAsync(cancellationTokenSource);
                    if (splashScreen.IsEnabled)
                    {
                        splashScreen.Close();
                    }

                    if (result.Value == ResultValue.ERR_PROXY)
                    {
                        string proxyServer = viewModel.HostServerUrl;
                        // GetProxy returns the destination itself when no proxy applies to it, so
                        // the prefilled address can be the server's own address.
                        var proxyInfo = new Maevex2ProxyInfo
                        {
                            Address = System.Net.WebRequest.DefaultWebProxy.GetProxy(new Uri(proxyServer)).ToString(),
                            UserName = viewModel.ProxyUserName,
                            Password = viewModel.ProxyPassword
                        };

                        WebProxyViewModel proxyView = new WebProxyViewModel(proxyInfo);
                        WebProxy proxyConfigurationWindow = new WebProxy(proxyView)
                        {
                            Owner = Application.Current.MainWindow
                        };

                        // Open window to let user input the network (proxy) configuration.
                        MainWindow.ShowModalDialog(proxyConfigurationWindow);

                        // Update the streaming server with the network configuration that was input by the user
                        proxyConfigurationCanceledbyUser = proxyConfigurationWindow.Cancelled;
                        if (!proxyConfigurationWindow.Cancelled)
                        {
                            viewModel.ProxyAddr = proxyInfo.Address;
                            viewModel.ProxyUserName = proxyInfo.UserName;
                            viewModel.ProxyPassword = proxyInfo.Password;
                            // UpdateProxy is called only after all three values have been stored
                            // on the view model.
                            viewModel.UpdateProxy();
                        }
                    }
                }
                
            } while ((result.Value == ResultValue.ERR_PROXY) &&
                     (proxyConfigurationCanceledbyUser == false));

            if (!(bool)result)
            {
                UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"),
                    StringProvider.LoadString("ResultValue_OperationFailed"), result.Details, null,
                    Application.Current.MainWindow);
            }
        }

        private void ProviderSettingsLostFocus(object sender, RoutedEventArgs e)
        {
            // Both casts are tried, so a CDN generic streamer and a Wowza streamer each save their
            // provider settings when the field loses focus.
            TextEdit textEdit = sender as TextEdit;
            // Update the settings item
            (textEdit?.DataContext as Sv2StreamerCdnGenericViewModel)?.SaveProvidersSettings();
            (textEdit?.DataContext as Sv2StreamerWowzaViewModel)?.SaveProvidersSettings();
        }

        private void OnLoadDefaultApiRestUri(object sender, RoutedEventArgs e)
        {
            ((sender as Button)?.DataContext as Sv2StreamerWowzaViewModel)?.LoadDefaultRestHostServerUrl();
        }

        private void FriendlyNameLostFocus(object sender, RoutedEventArgs e)
        {
            // Tells a CDN generic streamer that the user has edited its friendly name.
            TextEdit textEdit = sender as TextEdit;
            ((textEdit?.DataContext as Sv2StreamerCdnGenericViewModel))?.FriendlyNameModifiedByUser();
        }

        private void OnClickShowHideStremingKey(object sender, RoutedEventArgs e)
        {
            // Flips key visibility and sets the button text to match; the labels are fixed English
            // strings, not loaded through StringProvider.
            Button button = sender as Button;
            if (button?.DataContext is Sv2StreamerCdnGenericViewModel viewModel)
            {
                viewModel.IsStreamingKeyVisible = !viewModel.IsStreamingKeyVisible;
                button.Content = viewModel.IsStreamingKeyVisible ? "Hide" : "Show";
            }
        }

        private void StreamingKeyPasswordBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Saves the provider settings when the key box loses focus, as
            // ProviderSettingsLostFocus does for text fields.
            PasswordBoxEdit passwordbox = sender as PasswordBoxEdit;
            ((passwordbox?.DataContext as Sv2StreamerCdnGenericViewModel))?.SaveProvidersSettings();
        }

        /// <summary>
        /// Each edited cell in the manual HLS table makes the view model update its manual level
        /// settings.
        /// </summary>
        private void HlsManualSelectionGrid_CellValueChanged(object sender,
            DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            ((sender as TableView)?.DataContext as Sv2StreamerHLSViewModel)?.UpdateManualHLSLevelSettings();
        }

        private void OnSelectFastCdnPreset(object sender, RoutedEventArgs e)
        {
            // Update the encoder preset per user's selection in the dialog.
            Sv2EncoderViewModel encoderViewModel = (sender as Button)?.DataContext as Sv2EncoderViewModel;
            SelectFastCdnSettingsViewModel selectFastCdnSettingsViewModel 
                = new SelectFastCdnSettingsViewModel(encoderViewModel.AvailableFastEncodingPresets);
            SelectFastCdnSettings selectFastUI = new SelectFastCdnSettings(selectFastCdnSettingsViewModel)
            {
                Owner = Application.Current.MainWindow
            };
            MainWindow.ShowModalDialog(selectFastUI);
            // A cancelled dialog leaves the encoder's preset as it was.
            if (!selectFastUI.Cancelled)
            {
                encoderViewModel.FastEncodingPreset = selectFastCdnSettingsViewModel.FastEncodingPreset;
            }
        }

        /// <summary>
        /// When HDCP is enabled and the choice panel loads, removes DASH, Integration API, UDP
        /// MP2TS and HLS from the encoder's UnusedProtocols. The list is changed on the view model
        /// itself, so ProtocolAddButtonClickHandler's one-protocol shortcut counts only what
        /// remains.
        /// </summary>
        private void OnUnusedProtocolsStackPanelLoaded(object sender, RoutedEventArgs e)
        {
            var parentVM = DataContext as Sv2EncoderSettingsViewModel;
            var encoderVM = (Sv2EncoderViewModel)((FrameworkElement)e.OriginalSource).DataContext;
            if (parentVM.EnableHDCP)
            {
                encoderVM.UnusedProtocols.Remove(StreamingProtocol.Dash);
                encoderVM.UnusedProtocols.Remove(StreamingProtocol.Integration_Api);
                encoderVM.UnusedProtocols.Remove(StreamingProtocol.UDP_MP2TS);
                encoderVM.UnusedProtocols.Remove(StreamingProtocol.HLS);
            }
        }

        /// <summary>
        /// When HDCP is enabled and the panel loads, narrows the processor's encoder choices to
        /// Cdn_Undefined alone. This matches EncoderListViewSelectionChangedHandler, which adds
        /// encoders without provider info when HDCP is enabled.
        /// </summary>
        private void OnAvailableEncoderStackPanelLoaded(object sender, RoutedEventArgs e)
        {
            var parentVM = DataContext as Sv2EncoderSettingsViewModel;
            var processorVM = (Sv2ProcessorViewModel)((FrameworkElement)e.OriginalSource).DataContext;
            if (parentVM.EnableHDCP)
            {
                processorVM.AvailableEncoders.Clear();
                processorVM.AvailableEncoders.Add(CdnProviders.Cdn_Undefined);
            }
        }
    }
}
