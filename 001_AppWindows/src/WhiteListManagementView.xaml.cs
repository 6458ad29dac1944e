/*
 * Code-behind for a grid of units by units, where each cell holds a WhiteListItemViewModel with
 * access, pre-pairing, fast-switch and monitor settings that the user edits by clicking drawn
 * areas (canvases) in the cell template. While the view is visible it listens to the
 * WhiteListViewModel's change and rebuild events: before a rebuild it records the selection and
 * column widths, and after the rebuild it restores them. Columns and rows get header view models
 * that are registered with the view model and deactivated when the view is hidden. Custom mouse
 * handling for cells and headers gives selection by row, by column and with Ctrl.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AppCommon;
using AppCommon.Util;
using AppCommon.ViewModels;
using DevExpress.Xpf.Core.Native;
using KVMClient;

namespace AppWindows
{
    public partial class WhiteListManagementView
    {
        /// <summary>
        /// Widths the user gave each unit column, keyed by UserGridTemplateColumn.ColumnName, so
        /// they survive a table rebuild; emptied when the view is hidden.
        /// </summary>
        private readonly Dictionary<string, DataGridLength> columnNameWidths = new Dictionary<string, DataGridLength>(50);

        /// <summary>
        /// Both templates are looked up once in the constructor and shared by every generated unit
        /// column and its header.
        /// </summary>
        private ControlTemplate columnHeaderTemplate;
        private DataTemplate cellTemplate;

        /// <summary>
        /// Selection recorded by TableRebuildingHandler and matched against the new rows in
        /// TableRebuiltHandler; -1 in selectedIndex means no recorded row.
        /// </summary>
        private List<DataGridCellInfo> selectedCells = new List<DataGridCellInfo>();
        private int selectedIndex = -1;
        private List<DataRowView> selectedItems = new List<DataRowView>();
        /// <summary>
        /// One monitor dialog is created for the life of the view and is shown again for each
        /// request, with a new data context each time.
        /// </summary>
        private MonitorManagementWindow monitorDialog;
        /// <summary>
        /// Canvas under the left button press, kept until the release so that a setting changes
        /// only when pressed and released on the same canvas.
        /// </summary>
        private Canvas pressedCanvas;

        public WhiteListManagementView()
        {
            this.InitializeComponent();

            this.IsVisibleChanged += this.OnIsVisibleChanged;

            // FindResource throws if a key is missing, so both resources must be defined in the
            // view's XAML.
            this.columnHeaderTemplate = (ControlTemplate)this.FindResource("ColumnHeaderTemplate");
            this.cellTemplate = (DataTemplate)this.FindResource("UnitCellTemplate");
            this.monitorDialog = new MonitorManagementWindow();
            // Once the dialog loses activation, for example because the user clicks back in the
            // grid, it is hidden rather than closed, so the same window can be shown again.
            this.monitorDialog.Deactivated += (sender, args) =>
            {
                this.monitorDialog.Hide();
            };
        }

        /// <summary>
        /// Yields the generated DataGridRow for each item that has a container, and skips items
        /// without one. When there is no items source it yields a null first, and it always ends
        /// with a null, so callers must accept null entries.
        /// </summary>
        public IEnumerable<DataGridRow> GetDataGridRows()
        {
            var itemsSource = this.dataGridWhiteList.ItemsSource;

            if (itemsSource == null)
            {
                yield return null;
            }

            if(itemsSource != null) 
            {
                foreach (var item in itemsSource)
                {
                    // ContainerFromItem returns null for items whose row has not been generated,
                    // so those items are skipped.
                    if (this.dataGridWhiteList.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
                    {
                        yield return row;
                    }
                }
            }

            yield return null;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = this.DataContext as WhiteListViewModel;
            // Subscribing on show and unsubscribing on hide keeps exactly one set of handlers
            // while visible, and stops a hidden view from reacting to rebuilds.
            if ((bool)e.NewValue)
            {
                // Make UI connections for event handlers.
                viewModel.ChangeBegins += this.ChangeBeginsHandler;
                viewModel.ChangeEnds += this.ChangeEndsHandler;
                viewModel.TableRebuilding += this.TableRebuildingHandler;
                viewModel.TableRebuilt += this.TableRebuiltHandler;

                viewModel.UpdateMainWindowActionStates();
                // Passing true here and false on hide switches tracking of the minimum
                // requirements on and off together with the view's visibility.
                viewModel.TrackForMinimumRequirements(true);
            }
            else
            {
                // Remove UI connections for event handlers.
                viewModel.ChangeBegins -= this.ChangeBeginsHandler;
                viewModel.ChangeEnds -= this.ChangeEndsHandler;
                viewModel.TableRebuilding -= this.TableRebuildingHandler;
                viewModel.TableRebuilt -= this.TableRebuiltHandler;

                viewModel.TrackForMinimumRequirements(false);

                // Clearing the widths means that saved widths last only across rebuilds that
                // happen while the view is shown.
                this.columnNameWidths.Clear();

                foreach (var column in this.dataGridWhiteList.Columns)
                {
                    if (column != null)
                    {
                        // Only headers built by OnAutoGeneratingColumn carry a
                        // WhiteListHeaderViewModel, so other columns are left alone.
                        if (column.Header is DataGridColumnHeader { DataContext: WhiteListHeaderViewModel headerViewModel })
                        {
                            headerViewModel?.Deactivate();
                        }
                    }
                }

                var gridRows = this.GetDataGridRows();
                if (gridRows != null)
                {
                    foreach (var gridRow in gridRows)
                    {
                        // Row headers are set in OnLoadingRow, so only rows that currently have a
                        // generated container are deactivated here.
                        if (gridRow?.Header is DataGridRowHeader { DataContext: WhiteListHeaderViewModel headerViewModel })
                        {
                            headerViewModel?.Deactivate();
                        }
                    }
                }

                this.groupFilteringPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Runs before the table is rebuilt. It replaces the recorded selection with the grid's
        /// current selected index, cells and items, then stores the width of every named unit
        /// column.
        /// </summary>
        private void TableRebuildingHandler(object sender, EventArgs e)
        {
            // The old record must be cleared first, because selectedCells is appended to with
            // AddRange rather than replaced.
            this.ResetSelection();
            this.selectedIndex = this.dataGridWhiteList.SelectedIndex;
            this.selectedCells.AddRange(this.dataGridWhiteList.SelectedCells);
            this.selectedItems = this.dataGridWhiteList.SelectedItems.Cast<DataRowView>().ToList();

            // Persist column widths for user customizations
            foreach (var column in this.dataGridWhiteList.Columns)
            {
                if (column is UserGridTemplateColumn templateColumn && !string.IsNullOrWhiteSpace(templateColumn.ColumnName))
                {
                    if (this.columnNameWidths.ContainsKey(templateColumn.ColumnName))
                    {
                        this.columnNameWidths[templateColumn.ColumnName] = column.Width;
                    }
                    else
                    {
                        this.columnNameWidths.Add(templateColumn.ColumnName, column.Width);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the rebuild. It selects everything, then removes each cell or item that
        /// matches nothing in the recorded selection, so the old selection is recreated on the new
        /// row objects. It then clears the record and puts back the saved column widths.
        /// </summary>
        private void TableRebuiltHandler(object sender, EventArgs e)
        {
            this.dataGridWhiteList.SelectedCells.Clear();
            this.dataGridWhiteList.SelectedIndex = this.selectedIndex;
           
            if (this.selectedCells.Count > 0 || this.selectedItems.Count > 0)
            {
                // Selecting everything first and then trimming lets the grid itself supply the new
                // cell and item objects, instead of building DataGridCellInfo values by hand.
                this.dataGridWhiteList.SelectAll();

                if (this.selectedCells.Count > 0)
                {
                    var toRecover = new List<DataGridCellInfo>();
                    foreach (var cell in this.dataGridWhiteList.SelectedCells)
                    {
                        var cellColumn = cell.Column as UserGridTemplateColumn;
                        var cellTextColumn = cell.Column as DataGridTextColumn;
                        var cellItem = cell.Item as DataRowView;

                        var found = false;
                        foreach (var selectedCell in this.selectedCells)
                        {
                            var selectedCellColumn = selectedCell.Column as UserGridTemplateColumn;
                            var selectedCellTextColumn = selectedCell.Column as DataGridTextColumn;
                            var selectedRowItem = selectedCell.Item as DataRowView;

                            // The column names are compared unless both cells are in
                            // DataGridTextColumns. For example, a recorded cell in row "Unit1" and
                            // column "X" keeps a new cell in row "unit1" and column "X", but
                            // removes a cell in row "Unit1" and column "Y".
                            if (cellTextColumn == null || selectedCellTextColumn == null)
                            {
                                if (!string.Equals(cellColumn?.ColumnName, selectedCellColumn?.ColumnName))
                                {
                                    continue;
                                }
                            }

                            // Rows are matched by the string in their first field, ignoring case;
                            // a match on any recorded cell is enough to keep the cell.
                            if (string.Equals(cellItem.Row.ItemArray[0] as string, selectedRowItem.Row.ItemArray[0] as string, StringComparison.OrdinalIgnoreCase))
                            {
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            toRecover.Add(cell);
                        }
                    }

                    // Removal is collected into a separate list and done afterwards, because the
                    // SelectedCells collection cannot be changed while it is being enumerated.
                    foreach (var rec in toRecover)
                    {
                        this.dataGridWhiteList.SelectedCells.Remove(rec);
                    }
                }

                if (this.selectedItems.Count > 0)
                {
                    var toRecover = new List<DataRowView>();
                    foreach (DataRowView item in this.dataGridWhiteList.SelectedItems)
                    {
                        bool found = false;
                        foreach (var selectedItem in this.selectedItems)
                        {
                            // The first fields are compared by value, so rows rebuilt with new
                            // key instances still match.
                            if (Equals(item.Row[0], selectedItem.Row[0]))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            toRecover.Add(item);
                        }
                    }

                    foreach (var rec in toRecover)
                    {
                        this.dataGridWhiteList.SelectedItems.Remove(rec);
                    }
                }
            }

            // The record is cleared once it has been used, so a later rebuild cannot restore an
            // out-of-date selection.
            this.ResetSelection();

            foreach (var column in this.dataGridWhiteList.Columns)
            {
                if (column is UserGridTemplateColumn templateColumn)
                {
                    // Columns whose name was not saved, such as units that are new after the
                    // rebuild, keep the width the grid gave them.
                    if (this.columnNameWidths.TryGetValue(templateColumn.ColumnName, out DataGridLength value))
                    {
                        column.Width = value;
                    }
                }
            }
        }

        /// <summary>
        /// Properties of type WhiteListItemViewModel become unit columns that use the shared cell
        /// template. String properties are generated but collapsed, and properties of any other
        /// type keep the grid's default column.
        /// </summary>
        private void OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyType == typeof(WhiteListItemViewModel))
            {
                var newGridColumn = new UserGridTemplateColumn();

                var viewModel = this.DataContext as WhiteListViewModel;
                // The view model may be null when no WhiteListViewModel is the DataContext, and
                // then the header shows no title.
                var columnTitle = viewModel?.GetColumnHeaderFromColumnName(e.PropertyName);

                newGridColumn.ColumnName = e.PropertyName;
                newGridColumn.CellTemplate = this.cellTemplate;
                e.Column = newGridColumn;

                // UI Element for the column header.
                var columnHeader = new DataGridColumnHeader
                {
                    Content = columnTitle,
                    Template = this.columnHeaderTemplate
                };

                var unitViewModel = viewModel?.GetUnitViewModelFromColumnName(e.PropertyName);

                // A header view model is attached only when the column name maps to a unit.
                // Without one the column keeps the default header, which ColumnHeaderClickHandler
                // still handles, but the header is not deactivated on hide.
                if (unitViewModel != null)
                {
                    var columnViewModel = new WhiteListHeaderViewModel();

                    // The header is activated with the unit's current count of pre-paired
                    // connections and its maximum, taken from the view model by the unit's Uuid.
                    var (prePairedConnections, maximumPrePairedConnections) = viewModel.GetPrePairedCounts(unitViewModel.Uuid);
                    columnViewModel.Activate(unitViewModel, prePairedConnections, maximumPrePairedConnections);
                    // Registering the header lets the view model keep it current, and the same
                    // method is used for row headers.
                    viewModel.AddHeader(unitViewModel, columnViewModel);

                    columnHeader.DataContext = columnViewModel;
                    e.Column.Header = columnHeader;
                }
            }
            else if(e.PropertyType == typeof(string))
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
        }

        // Populate the header equivalent of a row header in a DataGrid and its supporting view model.
        // The row header will have a different view model, the headers can be independently
        // selected and we must keep them up to date.
        private void OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            var viewModel = this.DataContext as WhiteListViewModel;
            if (e.Row.Item is DataRowView row)
            {
                var rowItems = row.Row?.ItemArray;

                // There are some rows that are null, we've got to skip them.
                if (rowItems != null)
                {
                    // The row's first field is its name; it is used both to find the unit and,
                    // below, to get the header text.
                    var unitViewModel = (this.DataContext as WhiteListViewModel)?.GetUnitViewModelFromRowName(row.Row.ItemArray[0] as string);

                    if (unitViewModel != null)
                    {
                        var rowViewModel = new WhiteListHeaderViewModel();
                        var (prePairedConnections, maximumPrePairedConnections) = viewModel.GetPrePairedCounts(unitViewModel.Uuid);
                        rowViewModel.Activate(unitViewModel, prePairedConnections, maximumPrePairedConnections);
                        viewModel.AddHeader(unitViewModel, rowViewModel);
                        var dataGridRowHeader = new DataGridRowHeader
                        {
                            Content = viewModel.GetRowHeaderFromRowName(row.Row.ItemArray[0] as string),
                            DataContext = rowViewModel
                        };
                        e.Row.Header = dataGridRowHeader;
                    }
                }
            }
        }


        /// <summary>
        /// Applies the click on one setting canvas of a cell to every selected cell. Which action
        /// is taken depends on the canvas name, and the new value is worked out from the clicked
        /// cell's original state, so every selected cell ends in the same state instead of each one
        /// being toggled. Only cells whose model is Accessible change.
        /// </summary>
        private void ModifySelectedCells(WhiteListItemViewModel.AccessType originalAccess, bool originalPrePairedState, bool originalFastSwitch, Canvas target)
        {
            var name = target?.Name;

            foreach (var cell in this.dataGridWhiteList.SelectedCells)
            {
                if (cell.Item is DataRowView rowView)
                {
                    // The column's position in the grid's column collection is used as an index
                    // into the row data; it follows the table's column order and does not change
                    // when the user reorders columns on screen.
                    var modeSettingValue = rowView.Row.ItemArray[this.dataGridWhiteList.Columns.IndexOf(cell.Column)];

                    if (modeSettingValue is WhiteListItemViewModel model && model.Accessibility == Accessibility.Accessible)
                    {
                        // For example, if the clicked cell was Allowed, every selected accessible
                        // cell becomes Forbidden with its extras removed; if it was Forbidden,
                        // None or Inherit, every cell becomes Allowed. Any other access value
                        // changes nothing.
                        if (name == "canvasCheckMark")
                        {
                            if (originalAccess == WhiteListItemViewModel.AccessType.Allowed)
                            {
                                // We're changing from "Allowed" to "Disallowed" so we remove any settings if there are any
                                model.UseFastSwitch = false;
                                model.IsPrePaired = false;

                                // Reset video output for all monitors.
                                foreach (var videoOutput in model.MonitorManagementViewModel.VideoOutputs)
                                {
                                    videoOutput.AllowVideoOutput = true;
                                }

                                model.Access = WhiteListItemViewModel.AccessType.Forbidden;
                            }
                            else if (originalAccess == WhiteListItemViewModel.AccessType.Forbidden ||
                                originalAccess == WhiteListItemViewModel.AccessType.None ||
                                originalAccess == WhiteListItemViewModel.AccessType.Inherit)
                            {
                                // If we're coming from any other state, we default to "Allowed"
                                model.Access = WhiteListItemViewModel.AccessType.Allowed;
                            }
                        }
                        else if (name == "canvasHID")
                        {
                            // Pre-pairing can be turned on only while the HID pre-connection
                            // maximum is not reached, but a cell that is already pre-paired can
                            // always change.
                            if (!model.HidPreConnectionMaximumReached || model.IsPrePaired)
                            {
                                model.IsPrePaired = !originalPrePairedState;
                            }
                        }
                        else if (name == "canvasLightning")
                        {
                            model.UseFastSwitch = !originalFastSwitch;
                        }
                        else if (name == "canvasMonitorManagement")
                        {
                            // The dialog opens only for cells that are Allowed. When several
                            // selected cells are Allowed, the dialog is moved and shown for each,
                            // so the last such cell in SelectedCells order is the one whose data
                            // context remains.
                            if(model.Access == WhiteListItemViewModel.AccessType.Allowed)
                            {
                                this.monitorDialog.DataContext = model.MonitorManagementViewModel;

                                var selectedCell = target.GetElementByName("buttonMonitorManagement") as Button;

                                // PointToScreen returns device pixels, while Window.Top and Left
                                // use device-independent units. For example, at 150% scaling the
                                // screen point (300, 150) becomes (200, 100). The dialog is then
                                // placed just below the button, level with its left edge.
                                var position = selectedCell.PointToScreen(new Point(0, 0));
                                var source = PresentationSource.FromVisual(this);
                                Point tarPoint = source.CompositionTarget.TransformFromDevice.Transform(position);

                                this.monitorDialog.Top = tarPoint.Y + selectedCell.Height;
                                this.monitorDialog.Left = tarPoint.X;

                                this.monitorDialog.HeaderItemTemplate = null;

                                this.monitorDialog.Show();
                           }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A press on a setting (a canvas of the cell template) of a cell that is already selected
        /// keeps the selection, so that the release changes every selected cell.
        /// </summary>
        private void OnCellLeftMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            // The nearest Canvas above the element that was hit is the setting the user pressed;
            // it is null when the press is outside any setting.
            this.pressedCanvas = TreeHelper.FindAncestor<Canvas>(e.OriginalSource as DependencyObject);
            if (this.pressedCanvas != null && sender is DataGridCell cell && cell.IsSelected)
            {
                // Marking the press as handled stops the grid from collapsing a multi-cell
                // selection to this one cell. A press on a cell that is not selected is passed on
                // and selects it as usual.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releasing on the pressed setting toggles it in the selected cells, starting from the
        /// state of the clicked cell.
        /// </summary>
        private void OnCellLeftMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            var canvas = this.pressedCanvas;
            // The stored canvas is cleared before checking, so a release with no matching press
            // does nothing.
            this.pressedCanvas = null;

            // The release must be on the same canvas that was pressed, and the cell must hold a
            // WhiteListItemViewModel in its column's slot of the row data; otherwise nothing
            // changes.
            if (canvas != null && canvas == TreeHelper.FindAncestor<Canvas>(e.OriginalSource as DependencyObject) &&
                sender is DataGridCell cell && cell.DataContext is DataRowView rowView &&
                rowView.Row.ItemArray[this.dataGridWhiteList.Columns.IndexOf(cell.Column)] is WhiteListItemViewModel model)
            {
                this.ModifySelectedCells(model.Access, model.IsPrePaired, model.UseFastSwitch, canvas);
            }
        }

        /// <summary>
        /// Right-button presses and releases on cells are marked handled, so they go no further,
        /// and right clicks do nothing in the grid.
        /// </summary>
        private void OnCellRightMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void OnCellRightMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Gives row headers their own selection behaviour: a plain click selects only that row, or
        /// clears the selection if the row is already selected, and a Ctrl click adds or removes
        /// just that row.
        /// </summary>
        private void RowHeaderClickHandler(object sender, MouseButtonEventArgs e)
        {
            this.dataGridWhiteList.Focus();

            if (sender is DataGridRowHeader row)
            {
                // The Header set in OnLoadingRow is itself a DataGridRowHeader, so it is the
                // Content of the grid's own row header, and its DataContext is the row's header
                // view model.
                var label = (row.Content as DataGridRowHeader)?.DataContext as WhiteListHeaderViewModel;
                if (label == null)
                {
                    return;
                }
                bool ctrlIsPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                var rows = this.GetDataGridRows();
                DataGridRow selectedRow = null;
                if (rows != null)
                {
                    foreach (var curRow in rows)
                    {
                        var next = (curRow?.Header as DataGridRowHeader)?.DataContext as WhiteListHeaderViewModel;
                        // The generated row is found by comparing the unit Uuid of its header view
                        // model with the clicked one. Rows that have no container are not among
                        // the candidates, and then the click is left to the grid.
                        if (label?.CommonDeviceProperties.Uuid == next?.CommonDeviceProperties.Uuid)
                        {
                            selectedRow = curRow;
                            break;
                        }
                    }
                }

                if(selectedRow != null)
                {
                    if (row.IsRowSelected)
                    {
                        if (ctrlIsPressed)
                        {
                            selectedRow.IsSelected = false;
                        }
                        else
                        {
                            // A plain click on a selected row clears the whole selection,
                            // including that row, rather than keeping it selected alone.
                            this.dataGridWhiteList.SelectedCells.Clear();
                        }
                    }
                    else
                    {
                        if (ctrlIsPressed)
                        {
                            selectedRow.IsSelected = true;
                        }
                        else
                        {
                            this.dataGridWhiteList.SelectedCells.Clear();
                            selectedRow.IsSelected = true;
                        }
                    }

                    // The event is handled only when a matching row was found, so the grid's own
                    // row-header click does not select the row again.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Selects a column by adding or removing a DataGridCellInfo for every item in that column.
        /// First it checks whether every cell of the column is already selected.
        /// </summary>
        private void ColumnHeaderClickHandler(object sender, MouseButtonEventArgs e)
        {
            this.dataGridWhiteList.Focus();

            if (sender is DataGridColumnHeader columnHeader)
            {
                bool ctrlIsPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                bool foundNotSelected = false;
                foreach (var item in this.dataGridWhiteList.Items)
                {
                    if (!this.dataGridWhiteList.SelectedCells.Contains(new DataGridCellInfo(item, columnHeader.Column)))
                    {
                        foundNotSelected = true;
                        break;
                    }
                }

                // If the column is fully selected, Ctrl removes just that column and a plain click
                // clears the whole selection. If not, Ctrl adds the missing cells and a plain
                // click replaces the selection with the column. With no items, the column counts
                // as fully selected, so a plain click only clears.
                if (!foundNotSelected)
                {
                    if (ctrlIsPressed)
                    {
                        foreach (var item in this.dataGridWhiteList.Items)
                        {
                            this.dataGridWhiteList.SelectedCells.Remove(new DataGridCellInfo(item, columnHeader.Column));
                        }
                    }
                    else
                    {
                        this.dataGridWhiteList.SelectedCells.Clear();
                        return;
                    }
                }
                else
                {
                    if (ctrlIsPressed)
                    {
                        foreach (var item in this.dataGridWhiteList.Items)
                        {
                            var cellInfo = new DataGridCellInfo(item, columnHeader.Column);
                            // The Contains check keeps cells that are already selected from being
                            // added twice.
                            if (!this.dataGridWhiteList.SelectedCells.Contains(cellInfo))
                            {
                                this.dataGridWhiteList.SelectedCells.Add(cellInfo);
                            }
                        }
                    }
                    else
                    {
                        this.dataGridWhiteList.SelectedCells.Clear();
                        foreach (var item in this.dataGridWhiteList.Items)
                        {
                            this.dataGridWhiteList.SelectedCells.Add(new DataGridCellInfo(item, columnHeader.Column));
                        }
                    }
                }
            }
        }

        private void GroupFilteringButtonClick(object sender, RoutedEventArgs e)
        {
            this.groupFilteringPopup.IsOpen = true;
        }

        /// <summary>
        /// All filters are switched on or off and then applied at once, so the list is filtered a
        /// single time.
        /// </summary>
        private void FilterButtonCheckAllClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as WhiteListViewModel;
            viewModel?.EnableAllFilters(true);
            viewModel?.ApplyFilters();
        }

        private void FilterButtonCheckNoneClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as WhiteListViewModel;
            viewModel?.EnableAllFilters(false);
            viewModel?.ApplyFilters();
        }

        private void FilterButtonCloseClick(object sender, RoutedEventArgs e)
        {
            this.groupFilteringPopup.IsOpen = false;
        }

        /// <summary>
        /// Any single filter checkbox change is applied right away.
        /// </summary>
        private void FilterCheckChangedHandler(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as WhiteListViewModel;
            viewModel?.ApplyFilters();
        }

        private void ChangeBeginsHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs when a multi-unit change finishes. If the result reports an exception or an SV2
        /// result, it shows an error message built from that result. Otherwise it shows a progress
        /// list of the affected devices for each task.
        /// </summary>
        private void ChangeEndsHandler(object sender, MultiUnitOperationResultEventArgs e)
        {
            var viewModel = this.DataContext as WhiteListViewModel;

            var messageKey = "ApplyFailed";

            if (e.Exception != null || e.SV2Result != null)
            {
                UIHelper.ShowMessage(
                    StringProvider.LoadString("DialogErrorTitle"),
                    StringProvider.LoadString(messageKey),
                    StringProvider.GetResultValueDescription(e.SV2Result.Value),
                    UIHelper.ImageSourceWarning,
                    Application.Current.MainWindow,
                    false,
                    false,
                    "",
                    StringProvider.GetErrorMessageFromResult(e.SV2Result)
                );
            }
            else
            {
                var multiProgressUi = new MultipleProgressMonitorView(
                    new MultipleProgressMonitorViewModel(
                        e.CompletionInfoByTasks,
                        StringProvider.LoadString("ProgressListHeader_AffectedDevices"),
                        canStop: true
                    ), 
                    Application.Current.MainWindow
                );

                // Trigger a Dialog
                multiProgressUi.ShowDialog();

                viewModel?.Resynchronize();
            }
        }

        /// <summary>
        /// Clears the recorded selection; selectedIndex goes back to -1, meaning no row.
        /// </summary>
        private void ResetSelection()
        {
            this.selectedCells.Clear();
            this.selectedIndex = -1;
            this.selectedItems.Clear();
        }

        /// <summary>
        /// Runs the grid's select-all command as a toggle. For example, with 10 items and 5 columns
        /// the grid is fully selected when 50 cells are selected; then the command clears the
        /// selection, and any smaller count selects all cells. The count includes collapsed
        /// columns.
        /// </summary>
        private void DataGridWhiteListSelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.dataGridWhiteList.Focus();

            if (this.dataGridWhiteList.SelectedCells.Count == this.dataGridWhiteList.Items.Count * this.dataGridWhiteList.Columns.Count)
            {
                this.dataGridWhiteList.UnselectAllCells();
            }
            else
            {
                this.dataGridWhiteList.SelectAllCells();
            }
        }
    }
}
