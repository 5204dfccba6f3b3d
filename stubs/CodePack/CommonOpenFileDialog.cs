// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog and CommonFileDialogResult
// (Windows API Code Pack), over the WinForms folder and file dialogs.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>How a common file dialog was closed.</summary>
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }

    /// <summary>
    /// An open dialog that picks a file, or a folder when <see cref="IsFolderPicker"/> is set.
    /// </summary>
    public class CommonOpenFileDialog : IDisposable
    {
        /// <summary>Pick a folder instead of a file.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>The dialog's caption.</summary>
        public string? Title { get; set; }

        /// <summary>The full path picked, once <see cref="ShowDialog"/> returned Ok.</summary>
        public string FileName { get; private set; } = string.Empty;

        /// <summary>Shows the dialog modally; Ok when the user picked a path.</summary>
        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using var folderDialog = new FolderBrowserDialog { Description = Title ?? string.Empty };
                if (folderDialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = folderDialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }

            using var fileDialog = new OpenFileDialog { Title = Title ?? string.Empty };
            if (fileDialog.ShowDialog() != DialogResult.OK)
                return CommonFileDialogResult.Cancel;
            FileName = fileDialog.FileName;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
