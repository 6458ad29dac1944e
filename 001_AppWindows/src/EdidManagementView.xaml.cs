namespace AppWindows
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using AppAndDevice;
    using AppCommon;
    using AppCommon.Util;
    using AppCommon.ViewModels;
    using Extio3;
    using Extio3.Types;
    using NLog;
    using EdidParser;
    using Key = System.Windows.Input.Key;

    /// <summary>
    /// This class provides UI bind-up for EDID management.
    /// </summary>
    public partial class EdidManagementView : Extio3BaseView
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        public EdidManagementView()
        {
            this.InitializeComponent();

            // The import-request handler is subscribed only while the view is visible, because the
            // event is static and would otherwise keep hidden views alive and let them show
            // prompts.
            this.IsVisibleChanged += this.OnIsVisibleChanged;
        }

        /// <summary>
        /// Called when dialog visibility changed.
        /// </summary>
        /// <param name="sender">Dialog.</param>
        /// <param name="e">Visibility change event args.</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Subscribe on show and unsubscribe on hide so that each visible view holds
                // exactly one handler, even after repeated show and hide cycles.
                EdidManagementViewModel.ImportExternalChangesRequested += this.ViewModel_ImportExternalChangesRequested;
            }
            else
            {
                EdidManagementViewModel.ImportExternalChangesRequested -= this.ViewModel_ImportExternalChangesRequested;
            }
        }

        private void ViewModel_ImportExternalChangesRequested(object sender, ImportExternalChangesEventArgs e)
        {
            // The affected devices are listed one per line and shown in the dialog's details text.
            StringBuilder sb = new StringBuilder();

            foreach (string device in e.AffectedDevices)
            {
                sb.AppendLine(device);
            }

            MessageWindowResult result = UIHelper.ShowMessage(
                StringProvider.LoadString("DialogTitle"),
                StringProvider.LoadString("EdidManagement_ExternalSettingsChangesMessage"),
                string.Format(StringProvider.LoadString("EdidManagement_ExternalSettingsChangesDetailsFormat"), sb.ToString()),
                null,
                Application.Current.MainWindow,
                true);

            // Only an explicit Yes sets AcceptChanges; closing or refusing the dialog leaves it at
            // its incoming value, so the changes are not taken.
            if (result == MessageWindowResult.Yes)
            {
                e.AcceptChanges = true;
            }
        }

        /// <summary>
        /// Handles TX header mouse up event to select/unselect columns.
        /// </summary>
        /// <param name="sender">Event sender (Grid).</param>
        /// <param name="e">Mouse event args.</param>
        private void TxHeaderMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click without Ctrl does nothing here, so header columns are toggled only with Ctrl
            // held. The DataTemplate raises MouseUp from both the Grid and its TextBlock.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Find header context, toggle
                FrameworkElement senderElement = sender as FrameworkElement;
                if (senderElement != null)
                {
                    EdidManagementItemViewModel context = senderElement.DataContext as EdidManagementItemViewModel;
                    if (context != null)
                    {
                        context.IsSelected = !context.IsSelected;
                    }
                }
            }
        }

        /// <summary>
        /// Called when EDID is chosen to import.
        /// </summary>
        /// <param name="sender">Button.</param>
        /// <param name="e">Event args.</param>
        private void OnImportEdidClicked(object sender, RoutedEventArgs e)
        {
            TxSettingsViewModel viewModel = this.GetViewModel() as TxSettingsViewModel;
            if (viewModel != null)
            {
                // The filter reuses the export file type, so files saved by export can be imported
                // again.
                CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                dialog.InitialDirectory = string.Empty;
                dialog.DefaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // EnsureFileExists is off, so a missing file is caught below as
                // FileNotFoundException instead of being blocked by the dialog.
                dialog.EnsureFileExists = false;
                dialog.EnsurePathExists = true;
                dialog.AllowNonFileSystemItems = false;
                dialog.Filters.Add(new CommonFileDialogFilter(StringProvider.LoadString("ExportEdid_FileType_DisplayName"), StringProvider.LoadString("ExportEdid_FileType_Extensions")));

                CommonFileDialogResult result = dialog.ShowDialog();
                if (result == CommonFileDialogResult.Ok)
                {
                    string exportResultMessage = string.Format(StringProvider.LoadString("ExportEdidResult"), dialog.FileName);
                    // The event is marked handled once the user confirms a file, whether or not
                    // the read succeeds.
                    e.Handled = true;

                    try
                    {
                        byte[] edidBuffer = File.ReadAllBytes(dialog.FileName);

                        // The bytes are parsed only to check them; the selected inputs are updated
                        // only if parsing succeeds.
                        if (new EdidParser(edidBuffer).InitializationFailed)
                        {
                            UIHelper.ShowMessage(StringProvider.LoadString("DialogTitle"), StringProvider.LoadString("EdidManagement_InvalidEdid_Message"), StringProvider.LoadString("EdidManagement_InvalidEdid_Details"), null, Application.Current.MainWindow);
                        }
                        else
                        {
                            // The file name goes along with the bytes, so the view model can
                            // record where the imported data came from.
                            viewModel.EdidManagementViewModel.UpdateSelectedInputsWithImportedEdid(dialog.FileName, edidBuffer);
                        }
                    }
                    catch (Exception readError) when (readError is ArgumentException || readError is NotSupportedException || readError is FileNotFoundException || readError is IOException || readError is SecurityException || readError is UnauthorizedAccessException || readError is ObjectDisposedException)
                    {
                        // Read errors are logged and nothing else happens; no message reaches the
                        // user, and the selected inputs stay as they were.
                        Log.Error(readError, $"Failed to load EDID buffer from file '{dialog.FileName}'.", 149);
                        string resultValue = StringProvider.LoadString("ResultValue_OperationFailed");
                    }
                }
            }
        }

        /// <summary>
        /// Called when EDID is chosen to be cleared.
        /// </summary>
        /// <param name="sender">Button.</param>
        /// <param name="e">Event args.</param>
        private void OnClearEdidClicked(object sender, RoutedEventArgs e)
        {
            (this.GetViewModel() as TxSettingsViewModel)?.EdidManagementViewModel?.UpdateSelectedInputsWithEmptyEdid();
        }

        /// <summary>
        /// Called when EDID is chosen to be replaced by current EDID.
        /// </summary>
        /// <param name="sender">UI element.</param>
        /// <param name="e">Event args.</param>
        private void OnUseCurrentEdidClicked(object sender, RoutedEventArgs e)
        {
            (this.GetViewModel() as TxSettingsViewModel)?.EdidManagementViewModel?.UpdateSelectedInputsWithCurrentEdid(true, true);
        }

        /// <summary>
        /// Called when EDID is chosen to be replaced by current EDID.
        /// </summary>
        /// <param name="sender">UI element.</param>
        /// <param name="e">Event args.</param>
        private void MixedStateEdidCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (this.GetViewModel() as TxSettingsViewModel)?.EdidManagementViewModel?.UpdateSelectedInputsWithCurrentEdid(true, false);
        }

        /// <summary>
        /// Called when input list item is pressed.
        /// </summary>
        /// <param name="sender">UI element.</param>
        /// <param name="e">Event args.</param>
        private void InputPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectInput(sender);
        }

        /// <summary>
        /// Called when input list item is pressed.
        /// </summary>
        /// <param name="sender">UI element.</param>
        /// <param name="e">Event args.</param>
        private void InputKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Return and Space select the focused item the same way a mouse press does.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                this.SelectInput(sender);
            }
        }

        private void SelectInput(object sender)
        {
            // A plain click or key press replaces the selection, and with Ctrl held it adds to it.
            // The item is toggled after the clear, so a plain click always leaves the item
            // selected.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                (this.GetViewModel() as TxSettingsViewModel)?.EdidManagementViewModel?.ClearSelection();
            }

            ListViewItem senderElement = sender as ListViewItem;
            if (senderElement != null)
            {
                EdidManagementInputViewModel context = senderElement.DataContext as EdidManagementInputViewModel;
                if (context != null)
                {
                    context.IsSelected = !context.IsSelected;
                }
            }
        }

        /// <summary>
        /// Called when EDID management mode is changed to manual for all inputs.
        /// </summary>
        /// <param name="sender">UI element.</param>
        /// <param name="e">Event args.</param>
        private void OnButtonSwitchAllToFixed(object sender, RoutedEventArgs e)
        {
            (this.GetViewModel() as TxSettingsViewModel)?.EdidManagementViewModel?.UpdateSelectedInputsWithCurrentEdid(updateManualFixedEdids: true, updateCachedEdids: false);
        }

        /// <summary>
        /// Called when EDID management mode is changed to automatic for all inputs.
        /// </summary>
        /// <param name="sender">UI element.</param>
        /// <param name="e">Event args.</param>
        private void OnButtonSwitchAllToCached(object sender, RoutedEventArgs e)
        {
            (this.GetViewModel() as TxSettingsViewModel)?.EdidManagementViewModel?.UpdateSelectedInputsWithCurrentEdid(updateManualFixedEdids: false, updateCachedEdids: true);
        }

        /// <summary>
        /// Called when the user checks or unchecks the "Global Select" checkbox in the Audio Connected column header.
        /// </summary>
        /// <param name="sender">UI element.Global Check box</param>
        /// <param name="e">Event args.</param>
        private void OnCheckboxStateChanged(object sender, RoutedEventArgs e)
        {
            // When the sender is not a CheckBox, the handler does nothing.
            if (!(sender is CheckBox checkBox))
            {
                return;
            }

            // An indeterminate header checkbox counts as unchecked, which turns audio off for the
            // affected ports.
            var isChecked = checkBox.IsChecked ?? false;
            if (checkBox.DataContext is EdidManagementViewModel edidManagementViewModel)
            {
                foreach (var selectedPort in edidManagementViewModel.SelectedPortsByUnit)
                {
                    // Ports with empty display identification data are skipped, so audio presence
                    // is never set on cleared data.
                    if (!selectedPort.Item2.UncommittedEdidSettings.Information.Edid.SequenceEqual(EdidInformation.EmptyEDID))
                    {
                        selectedPort.Item2.UncommittedEdidSettings.Information.IsAudioPresent = isChecked;
                        // The dirty state is recalculated after each change, so the
                        // pending-changes indicator follows the edited settings.
                        selectedPort.Item2.UpdateIsDirty();
                    }
                }
            }
        }

        /// <summary>
        /// Called when the user checks or unchecks the "Audio Connected" checkbox in an audio column.
        /// </summary>
        /// <param name="sender">UI element.</param>
        /// <param name="e">Event args.</param>
        private void OnCheckboxAudioClicked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = e.Source as CheckBox;
            if (checkBox != null)
            {
                // A click that lands on the indeterminate state is turned into unchecked, so the
                // user can only choose between checked and unchecked.
                if (checkBox.IsChecked == null)
                {
                    checkBox.IsChecked = false;
                }
            }
        }
    }
}
