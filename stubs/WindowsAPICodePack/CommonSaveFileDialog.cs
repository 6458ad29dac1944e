// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonSaveFileDialog (Windows API Code Pack):
// WPF's Microsoft.Win32.SaveFileDialog.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>A dialog that chooses the name of a file to write.</summary>
    public class CommonSaveFileDialog : CommonFileDialog
    {
        /// <summary>Gets or sets whether the user must confirm replacing an existing file.</summary>
        public bool OverwritePrompt { get; set; } = true;

        /// <inheritdoc/>
        public override CommonFileDialogResult ShowDialog()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                OverwritePrompt = OverwritePrompt,
            };
            Configure(dialog);
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            FileName = dialog.FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
