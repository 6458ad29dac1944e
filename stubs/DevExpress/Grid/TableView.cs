// Stand-in for DevExpress.Xpf.Grid.TableView and CellValueChangedEventArgs (DevExpress WPF): an
// editable table (a WPF DataGrid) that raises CellValueChanged after an edit has changed a cell's
// value.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DevExpress.Xpf.Grid
{
    /// <summary>Handles a TableView's CellValueChanged event.</summary>
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    /// <summary>The arguments of a TableView's CellValueChanged event.</summary>
    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        internal CellValueChangedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    /// <summary>
    /// A table of rows (a <see cref="DataGrid"/>). When an edit of a cell is committed and the
    /// cell's value differs from the value before the edit, <see cref="CellValueChanged"/> is
    /// raised, after the new value has reached the row's item. Columns whose value cannot be
    /// read back (template columns without ClipboardContentBinding) raise it on every commit.
    /// </summary>
    public class TableView : DataGrid
    {
        /// <summary>Identifies <see cref="CellValueChanged"/>.</summary>
        public static readonly RoutedEvent CellValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(CellValueChanged), RoutingStrategy.Direct, typeof(CellValueChangedEventHandler), typeof(TableView));

        // The value of the cell being edited, as it was when the edit began.
        private object valueBeforeEdit;

        /// <summary>Raised after an edit has changed a cell's value.</summary>
        public event CellValueChangedEventHandler CellValueChanged
        {
            add { AddHandler(CellValueChangedEvent, value); }
            remove { RemoveHandler(CellValueChangedEvent, value); }
        }

        /// <inheritdoc/>
        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            valueBeforeEdit = e.Cancel ? null : e.Column.OnCopyingCellClipboardContent(e.Row.Item);
        }

        /// <inheritdoc/>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (e.Cancel || e.EditAction != DataGridEditAction.Commit)
            {
                return;
            }

            var column = e.Column;
            var item = e.Row.Item;
            var before = valueBeforeEdit;

            // The binding writes the new value once this event returns; compare after that.
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
            {
                // A column without a clipboard binding (a template column) cannot be read back;
                // each committed edit of it counts as a change.
                if (column.ClipboardContentBinding == null || !Equals(before, column.OnCopyingCellClipboardContent(item)))
                {
                    RaiseEvent(new CellValueChangedEventArgs(CellValueChangedEvent, this));
                }
            }));
        }
    }
}
