/*
 * Lists the exported configurations and keeps that list current while the window is visible. A
 * timer rebuilds the bound view model every 2.5 seconds and reselects the item the user had
 * chosen. The buttons act on the selected item: rename opens the naming dialog, delete passes the
 * item to the view model, and the file button shows the configuration's file in Explorer. The
 * timer exists only while the window is visible and is rebuilt on each visibility change.
 */
using AppCommon.ViewModels;
using System.Windows;
using System;
using System.Timers;
using System.Collections.Generic;
using DevExpress.Xpf.Core;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AppWindows
{
  public partial class ConfigurationEdit : DXWindow
  {
    /// <summary>
    /// Created when the window becomes visible and disposed when it is hidden; null while the
    /// window is hidden.
    /// </summary>
    private System.Timers.Timer pollTimer;
    /// <summary>
    /// Set just before the UI update is queued and cleared as soon as the queue call returns, so it
    /// only spans the queuing, not the queued work.
    /// </summary>
    private bool inProgress;

    public ConfigurationEdit(AllExportedConfigurationViewModel viewModel)
    {
      InitializeComponent();

      this.DataContext = viewModel;
      this.IsVisibleChanged += IsVisibleChangedHandler;
    }

    /// <summary>
    /// The old timer is always torn down first, so showing the window twice in a row never leaves
    /// two timers firing RefreshList.
    /// </summary>
    private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Remove the timer if running.
      if (pollTimer != null)
      {
        pollTimer.Stop();
        // Unhooking before Dispose stops a tick already in flight from reaching this window
        // through a leftover handler.
        pollTimer.Elapsed -= RefreshList;
        pollTimer.Dispose();
        pollTimer = null;
      }

      // Start a timer to watch for device list changes
      if ((bool)e.NewValue)
      {
        pollTimer = new System.Timers.Timer();
        pollTimer.Elapsed += RefreshList;
        pollTimer.Interval = 2500;
        pollTimer.Enabled = true;
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread because System.Timers.Timer raises Elapsed there.
    /// </summary>
    private void RefreshList(object sender, EventArgs e)
    {
      if (inProgress)
      {
        return;
      }
      inProgress = true;
      // We need to update the view in the UI thread.
      this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)delegate
      {

        ExportedConfigurationViewModel selectedModel = this.listConfigurations.SelectedItem as ExportedConfigurationViewModel;
        string selectedConfigurationName = null;
        if (selectedModel != null)
        {
          selectedConfigurationName = selectedModel.Configuration.FileName;
        }

        var configViewModel = (this.DataContext as AllExportedConfigurationViewModel);
        configViewModel.Rebuild();

        foreach (ExportedConfigurationViewModel item in this.listConfigurations.Items)
        {
          if (item.Configuration.FileName == selectedConfigurationName)
          {
            selectedModel = item;
            this.listConfigurations.SelectedItem = selectedModel;
            // Forces layout so the container for the newly selected item exists before it is
            // looked up; when none is returned, focus is skipped.
            this.listConfigurations.UpdateLayout();
            ListViewItem lvi = listConfigurations.GetListViewItem(listConfigurations.SelectedIndex);
            if (lvi == null)
              break;
            lvi.Focus();
            break;
          }
        }
      });
            inProgress = false;
    }

    private void OnButtonRenameClick(object sender, RoutedEventArgs e)
    {
      AllExportedConfigurationViewModel viewModel = this.DataContext as AllExportedConfigurationViewModel;

      if (this.listConfigurations.SelectedItem != null)
      {
        ExportedConfigurationViewModel selectedModel = listConfigurations.SelectedItem as ExportedConfigurationViewModel;
        // Collects every user-defined name, then drops the selected item's own name so the rename
        // dialog accepts the unchanged name; Remove takes out only the first match, so a second
        // copy of that name still counts as taken.
        List<string> namesInUse = new List<string>();
        foreach (var item in viewModel.UserDefinedConfigurations)
        {
          namesInUse.Add(item.Name);
        }
        namesInUse.Remove(selectedModel.Name);

        // The selected view model is passed in directly, so the dialog's Save acts on the item
        // shown in this list.
        var window = new ConfigurationCreate(selectedModel, namesInUse);
        window.Owner = this;
        window.ShowDialog();
      }
    }

    private void ButtonDeleteClick(object sender, RoutedEventArgs e)
    {
      AllExportedConfigurationViewModel viewModel = this.DataContext as AllExportedConfigurationViewModel;

      if (this.listConfigurations.SelectedItem != null)
      {
        ExportedConfigurationViewModel selectedModel = listConfigurations.SelectedItem as ExportedConfigurationViewModel;
        viewModel.Delete(selectedModel);
      }

    }

    private void OnButtonFileClick(object sender, RoutedEventArgs e)
    {
      ExportedConfigurationViewModel selectedModel = listConfigurations.SelectedItem as ExportedConfigurationViewModel;
      if (selectedModel == null)
      {
        return;
      }
      string fileName = selectedModel.Configuration.FileName.ToString();
      // Explorer's /Select switch opens the containing folder with the file highlighted; the path
      // is quoted so spaces in it survive.
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
         "Explorer.exe", string.Format(@"/Select, ""{0}""", fileName))); 
    }

  }
}
