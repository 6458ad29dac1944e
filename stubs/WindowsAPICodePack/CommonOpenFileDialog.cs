// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code Pack):
// WPF's Microsoft.Win32.OpenFileDialog, or WinForms' FolderBrowserDialog when a folder is picked.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>A dialog that chooses one or more existing files, or a folder.</summary>
    public class CommonOpenFileDialog : CommonFileDialog
    {
        private IList<string> fileNames = new List<string>();

        /// <summary>Gets or sets whether a folder is chosen instead of files.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>Gets or sets whether several files may be chosen.</summary>
        public bool Multiselect { get; set; }

        /// <summary>Gets the chosen files (or the chosen folder).</summary>
        public IEnumerable<string> FileNames => new ReadOnlyCollection<string>(fileNames);

        /// <inheritdoc/>
        public override CommonFileDialogResult ShowDialog()
        {
            return IsFolderPicker ? ShowFolderDialog() : ShowFileDialog();
        }

        private CommonFileDialogResult ShowFileDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = Multiselect,
                ShowReadOnly = EnsureReadOnly,
                ReadOnlyChecked = EnsureReadOnly,
            };
            Configure(dialog);
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            fileNames = new List<string>(dialog.FileNames);
            FileName = dialog.FileName;
            return CommonFileDialogResult.Ok;
        }

        private CommonFileDialogResult ShowFolderDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title ?? string.Empty;
                dialog.SelectedPath = StartDirectory;
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath))
                {
                    return CommonFileDialogResult.Cancel;
                }

                // The folder browser only offers existing folders, which meets EnsurePathExists.
                fileNames = new List<string> { dialog.SelectedPath };
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
