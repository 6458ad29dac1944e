using AppCommon.ViewModels;
using DevExpress.Xpf.Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Lists the stored configurations of an encoder or decoder to rename or delete them, or to
    /// show a configuration's file in Explorer. While the window is visible the list is rebuilt
    /// every 2.5 seconds, so files changed outside the program show up.
    /// </summary>
    public partial class Sv2ConfigurationEdit : DXWindow
    {
        private System.Timers.Timer pollTimer;
        private bool inProgress;

        public Sv2ConfigurationEdit(Sv2AllExportedConfigurationViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
            this.IsVisibleChanged += IsVisibleChangedHandler;
        }

        /// <summary>
        /// A timer exists only while the window is visible; the old one is always torn down first.
        /// </summary>
        private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (pollTimer != null)
            {
                pollTimer.Stop();
                pollTimer.Elapsed -= RefreshList;
                pollTimer.Dispose();
                pollTimer = null;
            }

            if ((bool)e.NewValue)
            {
                pollTimer = new System.Timers.Timer(2500);
                pollTimer.Elapsed += RefreshList;
                pollTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; the rebuild itself runs on the UI thread, and a tick is
        /// skipped while the previous rebuild has not finished.
        /// </summary>
        private void RefreshList(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (inProgress)
            {
                return;
            }

            inProgress = true;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)delegate
            {
                try
                {
                    // The selection is remembered by file name, because Rebuild may replace the
                    // item objects.
                    string selectedFileName = (this.listConfigurations.SelectedItem as Sv2ExportedConfigurationViewModel)?.Configuration?.FileName;

                    (this.DataContext as Sv2AllExportedConfigurationViewModel).Rebuild();

                    foreach (Sv2ExportedConfigurationViewModel item in this.listConfigurations.Items)
                    {
                        if (selectedFileName != null && item.Configuration?.FileName == selectedFileName)
                        {
                            this.listConfigurations.SelectedItem = item;
                            this.listConfigurations.UpdateLayout();
                            (this.listConfigurations.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem)?.Focus();
                            break;
                        }
                    }
                }
                finally
                {
                    inProgress = false;
                }
            });
        }

        private void OnButtonRenameClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as Sv2AllExportedConfigurationViewModel;

            if (this.listConfigurations.SelectedItem is Sv2ExportedConfigurationViewModel selectedModel)
            {
                // The selected configuration's own name stays allowed, so keeping it passes.
                var namesInUse = new List<string>();
                foreach (var item in viewModel.UserDefinedConfigurations)
                {
                    namesInUse.Add(item.Name);
                }
                namesInUse.Remove(selectedModel.Name);

                var window = new Sv2ConfigurationCreate(selectedModel, namesInUse);
                window.Owner = this;
                window.ShowDialog();
            }
        }

        private void ButtonDeleteClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as Sv2AllExportedConfigurationViewModel;

            if (this.listConfigurations.SelectedItem is Sv2ExportedConfigurationViewModel selectedModel)
            {
                viewModel.Delete(selectedModel);
            }
        }

        private void OnButtonFileClick(object sender, RoutedEventArgs e)
        {
            var selectedModel = listConfigurations.SelectedItem as Sv2ExportedConfigurationViewModel;
            if (selectedModel?.Configuration?.FileName == null)
            {
                return;
            }

            // Explorer's /select opens the containing folder with the file highlighted.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "Explorer.exe", string.Format(@"/select, ""{0}""", selectedModel.Configuration.FileName)));
        }
    }
}
