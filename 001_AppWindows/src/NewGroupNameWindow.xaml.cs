using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppCommon;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Window that obtains a new group name from the user
    /// </summary>
    public partial class NewGroupNameWindow : DXWindow
    {
        /// <summary>
        /// Create new name window
        /// </summary>
        public NewGroupNameWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Close and indicate that the user has selected a new group name
        /// </summary>
        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // A blank name is refused by ValidateName: the editor shows the error and the window
            // stays open.
            if (!groupNameTextEdit.DoValidate())
            {
                return;
            }

            // True tells the caller to read the entered name. Cancel returns false and creates no
            // group.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Close and indicate that the user has decided to abort creating a new group
        /// </summary>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Perform the validation when needed
        /// </summary>
        private void ValidateName(object sender, ValidationEventArgs e)
        {
            // Null, empty and whitespace-only names are invalid, so "   " fails. The error type
            // and message are assigned on every call, valid or not.
            e.IsValid = !string.IsNullOrWhiteSpace((string)e.Value);
            e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
            e.ErrorContent = StringProvider.LoadString("InvalidProperty_GroupName_Empty");
        }
    }
}
