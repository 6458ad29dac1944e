/*
 * Dialog for naming a configuration: the name editor's validation rejects any name found in the
 * supplied list, and Save asks the bound view model to persist itself before the window closes.
 */
using AppCommon.ViewModels;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using System.Collections.Generic;
using System.Windows;

namespace AppWindows
{
  public partial class ConfigurationCreate : DevExpress.Xpf.Core.DXWindow
  {
    /// <summary>
    /// Names the entered value may not take, as passed in by the caller; the caller leaves out the
    /// edited item's own current name.
    /// </summary>
    List<string> namesInUse;

    public ConfigurationCreate(ExportedConfigurationViewModel exportedConfigCreatedViewModel, List<string> namesInUse)
    {
      InitializeComponent();
      this.namesInUse = namesInUse;
      this.DataContext = exportedConfigCreatedViewModel;
    }

    private void ValidateName(object sender, ValidationEventArgs e)
    {
      // List.Contains compares strings exactly and is case-sensitive, so a name that differs only
      // in letter case passes.
      e.IsValid = !namesInUse.Contains(e.Value as string);
      if (!e.IsValid)
      {
        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
        e.ErrorContent = "Name already in use.";
      }
    }

    private void OnButtonSaveClick(object sender, RoutedEventArgs e)
    {
      ExportedConfigurationViewModel model = this.DataContext as ExportedConfigurationViewModel;
      // Save runs before Close, so the window stays open if Save throws.
      model.Save();

      Close();
    }

  }
}
