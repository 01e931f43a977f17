// Stand-in for the Windows API Code Pack's common file dialog (Microsoft.WindowsAPICodePack.Dialogs),
// the Vista-style open dialog. Here it shows the Windows Forms folder browser (IsFolderPicker) or
// open-file dialog, and FileName is the folder or file the user chose. EnsureReadOnly and
// AllowNonFileSystemItems are kept but change nothing: those dialogs offer no read-only choice and
// only file system items.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog : IDisposable
    {
        /// <summary>Picks a folder instead of a file.</summary>
        public bool IsFolderPicker { get; set; }

        public bool EnsureReadOnly { get; set; }

        public bool AllowNonFileSystemItems { get; set; }

        /// <summary>The folder the dialog opens in.</summary>
        public string InitialDirectory { get; set; }

        /// <summary>The chosen folder or file, after ShowDialog returned Ok.</summary>
        public string FileName { get; private set; }

        /// <summary>Shows the dialog owned by the window with this handle.</summary>
        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            return ShowDialog(ownerWindowHandle == IntPtr.Zero ? null : new Owner(ownerWindowHandle));
        }

        public CommonFileDialogResult ShowDialog()
        {
            return ShowDialog((IWin32Window)null);
        }

        CommonFileDialogResult ShowDialog(IWin32Window owner)
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory ?? string.Empty })
                {
                    if (dialog.ShowDialog(owner) != DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }
            using (var dialog = new OpenFileDialog { InitialDirectory = InitialDirectory ?? string.Empty })
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>A window known only by its handle.</summary>
        internal class Owner : IWin32Window
        {
            public Owner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
