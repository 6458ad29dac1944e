using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// A template column of a grid whose rows are <see cref="DataRowView"/>s. It remembers the
    /// name of the table column it shows (<see cref="ColumnName"/>), and its cell template gets
    /// that field of the row (for example a user or white-list item view model) as its data,
    /// not the whole row.
    /// </summary>
    public class UserGridTemplateColumn : DataGridTemplateColumn
    {
        /// <summary>
        /// Gets or sets the name of the table column shown; the views also use it to find the
        /// unit of the column and to remember the column's width across rebuilds.
        /// </summary>
        public string ColumnName { get; set; }

        /// <inheritdoc/>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return CreateCellContent(CellTemplate, dataItem);
        }

        /// <inheritdoc/>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return CreateCellContent(CellEditingTemplate ?? CellTemplate, dataItem);
        }

        private FrameworkElement CreateCellContent(DataTemplate template, object dataItem)
        {
            object value = dataItem;
            if (dataItem is DataRowView rowView && ColumnName != null && rowView.Row.Table.Columns.Contains(ColumnName))
            {
                value = rowView.Row[ColumnName];
            }

            return new ContentPresenter
            {
                Content = value,
                ContentTemplate = template,
            };
        }
    }
}
