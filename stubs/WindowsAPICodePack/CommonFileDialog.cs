// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack): CommonFileDialog,
// CommonFileDialogFilter and CommonFileDialogResult, shown through WPF's Microsoft.Win32 file
// dialogs.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>How a common file dialog was closed.</summary>
    public enum CommonFileDialogResult
    {
        /// <summary>The dialog has not been shown.</summary>
        None = 0,

        /// <summary>The user chose a file or folder.</summary>
        Ok = 1,

        /// <summary>The user cancelled the dialog.</summary>
        Cancel = 2,
    }

    /// <summary>A file type offered by a file dialog: a display name and its extensions.</summary>
    public class CommonFileDialogFilter
    {
        /// <summary>Initializes a new instance of the <see cref="CommonFileDialogFilter"/> class.</summary>
        /// <param name="rawDisplayName">The name shown for the file type.</param>
        /// <param name="extensionList">
        /// The extensions, separated by commas or semicolons; each may be written as "txt", ".txt"
        /// or "*.txt".
        /// </param>
        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            DisplayName = rawDisplayName ?? string.Empty;
            Extensions = new ReadOnlyCollection<string>(
                (extensionList ?? string.Empty)
                    .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(extension => extension.Trim().TrimStart('*').TrimStart('.'))
                    .Where(extension => extension.Length > 0)
                    .ToList());
        }

        /// <summary>Gets the name shown for the file type.</summary>
        public string DisplayName { get; }

        /// <summary>Gets the extensions, without dot or wildcard.</summary>
        public ReadOnlyCollection<string> Extensions { get; }

        /// <summary>
        /// Gives the filter in the form the Win32 dialogs take: "Name (*.a;*.b)|*.a;*.b" (all files
        /// when no extension is given).
        /// </summary>
        internal string ToWin32Filter()
        {
            var patterns = Extensions.Count == 0
                ? "*.*"
                : string.Join(";", Extensions.Select(extension => "*." + extension));
            var name = DisplayName.Replace("|", " ");
            return name + " (" + patterns + ")|" + patterns;
        }
    }

    /// <summary>
    /// What the open and save dialogs share. The dialog is shown by <see cref="ShowDialog"/>,
    /// owned by the application's active window.
    /// </summary>
    public abstract class CommonFileDialog
    {
        /// <summary>Gets or sets the dialog's title.</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets the folder the dialog starts in (empty: <see cref="DefaultDirectory"/>).</summary>
        public string InitialDirectory { get; set; }

        /// <summary>Gets or sets the folder used when <see cref="InitialDirectory"/> is empty.</summary>
        public string DefaultDirectory { get; set; }

        /// <summary>
        /// Gets or sets whether items outside the file system may be chosen. These dialogs only
        /// ever return file-system paths, so the value has no effect.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }

        /// <summary>Gets or sets whether the chosen file must exist.</summary>
        public bool EnsureFileExists { get; set; }

        /// <summary>Gets or sets whether the chosen file's folder must exist.</summary>
        public bool EnsurePathExists { get; set; }

        /// <summary>Gets or sets whether the read-only box of the open dialog is shown and checked.</summary>
        public bool EnsureReadOnly { get; set; }

        /// <summary>Gets or sets whether only valid file names are accepted.</summary>
        public bool EnsureValidNames { get; set; }

        /// <summary>
        /// Gets or sets whether the chosen file is added to the recent list. The WPF dialogs give no
        /// control over this, so the value has no effect.
        /// </summary>
        public bool AddToMostRecentlyUsedList { get; set; } = true;

        /// <summary>
        /// Gets or sets whether the places bar is shown. The WPF dialogs always show it, so the
        /// value has no effect.
        /// </summary>
        public bool ShowPlacesList { get; set; } = true;

        /// <summary>Gets or sets the extension added to a file name typed without one.</summary>
        public string DefaultExtension { get; set; }

        /// <summary>Gets or sets the file name the dialog starts with.</summary>
        public string DefaultFileName { get; set; }

        /// <summary>Gets the file types offered; the first is selected.</summary>
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>Gets the chosen file or folder (null until the user has chosen one).</summary>
        public string FileName { get; protected set; }

        /// <summary>Shows the dialog and waits until the user closes it.</summary>
        /// <returns><see cref="CommonFileDialogResult.Ok"/> when a file or folder was chosen.</returns>
        public abstract CommonFileDialogResult ShowDialog();

        /// <summary>Copies the shared settings to a WPF file dialog.</summary>
        protected void Configure(Microsoft.Win32.FileDialog dialog)
        {
            if (!string.IsNullOrEmpty(Title))
            {
                dialog.Title = Title;
            }

            dialog.InitialDirectory = StartDirectory;
            dialog.CheckFileExists = EnsureFileExists;
            dialog.CheckPathExists = EnsurePathExists;
            dialog.ValidateNames = EnsureValidNames;
            dialog.FileName = DefaultFileName ?? string.Empty;
            if (!string.IsNullOrEmpty(DefaultExtension))
            {
                dialog.DefaultExt = DefaultExtension.TrimStart('.');
                dialog.AddExtension = true;
            }

            if (Filters.Count > 0)
            {
                dialog.Filter = string.Join("|", Filters.Select(filter => filter.ToWin32Filter()));
                dialog.FilterIndex = 1;
            }
        }

        /// <summary>Gets the folder to start in: the initial directory, else the default one.</summary>
        protected string StartDirectory => string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory ?? string.Empty : InitialDirectory;
    }
}
