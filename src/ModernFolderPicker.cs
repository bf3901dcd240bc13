/*
 * The folder dialog behind the "Chọn thư mục..." button: Windows Forms' own FolderBrowserDialog,
 * owned by the setup window, which runs on Windows and under Mono alike.
 */
using System;
using System.Windows.Forms;

namespace PrivoZo
{
    public static class ModernFolderPicker
    {
        /// <summary>
        /// Returns the folder picked, starting from initialPath, or null when the user cancels.
        /// </summary>
        public static string PickFolder(IntPtr owner, string initialPath, string title)
        {
            using (var dialog = new FolderBrowserDialog { Description = title, SelectedPath = initialPath, ShowNewFolderButton = true })
            {
                return dialog.ShowDialog(Control.FromHandle(owner)) == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
