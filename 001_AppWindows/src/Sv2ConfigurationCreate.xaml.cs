using AppCommon.ViewModels;
using DevExpress.Xpf.Editors.Validation;
using System.Collections.Generic;
using System.Windows;

namespace AppWindows
{
  /// <summary>
  /// Names and saves an encoder or decoder configuration: a new one made from the current
  /// settings, or a stored one being renamed.
  /// </summary>
  public partial class Sv2ConfigurationCreate : DevExpress.Xpf.Core.DXWindow
  {
    List<string> namesInUse;

    public Sv2ConfigurationCreate(Sv2ExportedConfigurationViewModel exportedConfigCreatedViewModel, List<string> namesInUse)
    {
      InitializeComponent();
      this.namesInUse = namesInUse;
      this.DataContext = exportedConfigCreatedViewModel;
    }

    /// <summary>
    /// A name is refused when it is empty or exactly (case-sensitive) one of namesInUse.
    /// </summary>
    private void ValidateName(object sender, ValidationEventArgs e)
    {
      var name = e.Value as string;
      e.IsValid = !string.IsNullOrWhiteSpace(name) && !namesInUse.Contains(name);
      if (!e.IsValid)
      {
        e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
        e.ErrorContent = string.IsNullOrWhiteSpace(name) ? "A name is required." : "Name already in use.";
      }
    }

    /// <summary>
    /// Saves only with a valid name; otherwise the window stays open with the error shown.
    /// </summary>
    private void OnButtonSaveClick(object sender, RoutedEventArgs e)
    {
      if (!textName.DoValidate())
      {
        return;
      }

      Sv2ExportedConfigurationViewModel model = this.DataContext as Sv2ExportedConfigurationViewModel;
      model.Save();

      Close();
    }
  }
}
