using System;
using System.Windows;
using System.Windows.Controls;
using AppCommon.ViewModels;

namespace AppWindows
{
    /// <summary>
    /// Shows the progress of one background task (an IP range scan) and the elements it reports.
    /// </summary>
    public partial class ProgressMonitorView : Window
    {
        private readonly ProgressMonitorViewModel viewModel;
        private bool sortAscending;

        public ProgressMonitorView(ProgressMonitorViewModel viewModel)
        {
            this.viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
            elementColumn.Header = viewModel.ElementColumnName;

            // The element list is a plain List: the view refreshes it when the view model says so.
            viewModel.ResultAddedToList += OnResultAddedToList;
            Closed += (s, e) => viewModel.ResultAddedToList -= OnResultAddedToList;
            UpdateSummary();
        }

        private void OnResultAddedToList(object sender, EventArgs e)
        {
            lvElements.Items.Refresh();
            UpdateSummary();
        }

        private void UpdateSummary()
        {
            int count = viewModel.ElementInfoListCount;
            textBlockSummary.Text = $"{count} {(count == 1 ? viewModel.ElementNameSingularForm : viewModel.ElementNamePluralForm)}";
        }

        private void SortHeaderClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader header && header.Role != GridViewColumnHeaderRole.Padding)
            {
                sortAscending = !sortAscending;
                viewModel.SortListByElementName(sortAscending);
                lvElements.Items.Refresh();
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
