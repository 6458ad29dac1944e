/*
 * Small dialog that collects a user name and password: it is prefilled from the constructor
 * arguments, and OK stores the typed values, or empty strings if either field is blank. Callers
 * read the result through UserName and UserPassword after the dialog closes; Cancel leaves the
 * constructor values unchanged.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace AppWindows
{
  /// <summary>
  /// Interaction logic for RecordingCredentialsEditor.xaml
  /// </summary>
  internal partial class RecordingCredentialsEditor : DXWindow
  {
    private string userName;
    private string passWord;
    public RecordingCredentialsEditor(string username, string password)
    {
      userName = username;
      passWord = password;

      InitializeComponent();
      // The editors are filled in Loaded, after the template is applied, with the user name field
      // getting focus.
      Loaded += (sender, e) =>
      {
        textEditUsername.Focus();
        passwordBoxEdit.Text = UserPassword;
        textEditUsername.Text = UserName;
      };
    }

    public string UserName => userName;

    public string UserPassword => passWord;

    private void OkButtonClickHandler(object sender, RoutedEventArgs e)
    {
      // Both values are reset to empty when either field is blank, so a caller never gets a user
      // name without a password or the reverse.
      if (string.IsNullOrEmpty(passwordBoxEdit.Password) || string.IsNullOrEmpty(textEditUsername.Text))
      {
        userName = string.Empty;
        passWord = string.Empty;
        Close();
        return;
      }
      else
      {
        userName = textEditUsername.Text;
        passWord = passwordBoxEdit.Text;
      }
      Close();
    }

    private void CancelButtonClickHandler(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
