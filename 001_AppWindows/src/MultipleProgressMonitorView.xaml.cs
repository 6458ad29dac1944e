/*
 * A borderless, draggable owned window that shows a list of task units while its view model runs a
 * multi-step progress job. When the view model asks for successes only, the window puts a filter
 * on the list's shared default collection view. It refreshes that view whenever the view model
 * reports a success, and it removes both the filter and the subscription on Closing. Clicking a
 * column header toggles the sort direction, asks the view model to reorder, swaps arrow header
 * templates and refreshes the view. Closing is two-stage: the close button only sets MustCloseNow,
 * and the window really closes in OnAnimationCompleted.
 */
using AppCommon.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace AppWindows
{
    /// <summary>
    /// MultipleProgressMonitorView.xaml 的互動邏輯
    /// </summary>
    public partial class MultipleProgressMonitorView : Window
    {
        #region Private variables
        /// <summary>
        /// The header last used for sorting and its direction. Together they decide whether the
        /// next click on a header flips the direction or starts again at Ascending.
        /// </summary>
        private GridViewColumnHeader lastClickedHeader;
        private ListSortDirection lastDirection;
        #endregion

        #region Ctors & init funcs
        public MultipleProgressMonitorView(MultipleProgressMonitorViewModel viewModel, Window owner)
        {
            // DataContext and Owner are set before InitializeComponent, so the bindings created
            // while the XAML loads already resolve against the view model.
            DataContext = viewModel;
            Owner = owner;

            InitializeComponent();

            viewModel.StartMultipleProgressAsync();
            MouseDown += WindowDragMove_MouseDown;

            Closing += ViewClosing;

            // 加上 ShowOnlySuccesses 條件式判斷，避免因為訂閱此事件導致執行不必要的過濾動作。
            if (viewModel.ShowOnlySuccesses)
            {
                // The filter is installed on the default view of lvUnits.ItemsSource, and every
                // other user of that source shares this view. That is why it is removed again in
                // ViewClosing.
                viewModel.UnitListSuccessResultDetected += RefreshListView;
                CollectionViewSource.GetDefaultView(lvUnits.ItemsSource).Filter = SuccessFilter;
            }
        }

        private void ViewClosing(object sender, EventArgs e)
        {
            var viewModel = DataContext as MultipleProgressMonitorViewModel;

            // Closing 事件只會被執行一次，因此主動取消訂閱此事件
            Closing -= ViewClosing;

            // 取消訂閱事件、清除 filter 關聯物件
            if (viewModel.ShowOnlySuccesses)
            {
                viewModel.UnitListSuccessResultDetected -= RefreshListView;
                CollectionViewSource.GetDefaultView(lvUnits.ItemsSource).Filter = null;
            }
        }

        /// <summary>
        /// Refresh re-runs SuccessFilter over all items. The view does not re-evaluate a filter on
        /// its own when a property of an existing item changes.
        /// </summary>
        private void RefreshListView(object sender, EventArgs e)
        {
            CollectionViewSource.GetDefaultView(lvUnits.ItemsSource).Refresh();
        }

        /// <summary>
        /// Keeps only items whose IsSuccess is true.
        /// </summary>
        private bool SuccessFilter(object item) => (item as TaskInfo).IsSuccess;
        #endregion

        #region Event handlers
        /// <summary>
        /// The window does not close here; it only raises MustCloseNow on the view model.
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            (DataContext as MultipleProgressMonitorViewModel)
                .MustCloseNow = true;
        }

        private void SortHeaderClick(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            // The Padding-role header is the filler area to the right of the last column and has
            // no column behind it, so clicks there are ignored.
            if (header != null && header.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // A new header always starts Ascending, and repeated clicks on the same header
                // alternate. For example, clicks A, A, A, B give Ascending, Descending, Ascending,
                // then Ascending for B.
                if (header != lastClickedHeader)
                    direction = ListSortDirection.Ascending;
                else
                {
                    if (lastDirection == ListSortDirection.Ascending)
                        direction = ListSortDirection.Descending;
                    else
                        direction = ListSortDirection.Ascending;
                }

                // The column header text decides what gets sorted. See Sort for how the text is
                // matched.
                string header_item_name = header.Column.Header as string;
                Sort(header_item_name, direction);

                if (direction == ListSortDirection.Ascending)
                    header.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                else
                    header.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;

                // Remove arrow from previously sorted header 
                if (lastClickedHeader != null && lastClickedHeader != header)
                {
                    // Only the previous header is reset to the plain template, so at most one
                    // column shows an arrow at a time.
                    lastClickedHeader.Column.HeaderTemplate = Resources["HeaderTemplateNormal"] as DataTemplate;
                }

                lastClickedHeader = header;
                lastDirection = direction;

                CollectionViewSource.GetDefaultView(lvUnits.ItemsSource).Refresh();
            }
        }

        /// <summary>
        /// A blank or whitespace header sorts by success, and a header equal to TaskColumnName
        /// sorts by task name. For any other header nothing is reordered, although SortHeaderClick
        /// still updates the arrow and the stored direction.
        /// </summary>
        private void Sort(string header, ListSortDirection direction)
        {
            var viewModel = DataContext as MultipleProgressMonitorViewModel;
            if (string.IsNullOrWhiteSpace(header))
            {
                viewModel.SortListBySuccess(direction == ListSortDirection.Ascending);
                return;

            }

            if(header == viewModel.TaskColumnName)
            {
                viewModel.SortListByTaskName(direction == ListSortDirection.Ascending);
            }
        }

        /// <summary>
        /// Detaches the drag handler before Close, so no DragMove is attempted on a closing window.
        /// </summary>
        private void OnAnimationCompleted(object sender, EventArgs e)
        {
            MouseDown -= WindowDragMove_MouseDown;
            Close();
        }

        /// <summary>
        /// DragMove is called only for the left button, because WPF requires the left mouse button
        /// to be down when DragMove runs.
        /// </summary>
        private void WindowDragMove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
        #endregion
    }
}
