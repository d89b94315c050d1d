/*
 * Shows a modal open-file dialog with the given filter and returns the chosen path or paths, or
 * null when the dialog closes without OK.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace IOConfigTool.util
{
    /// <summary>
    /// 文件选择对话框(在UI线程调用), 取消时返回null
    /// </summary>
    public static class FileSelectorUtil
    {
        public static List<string> SelectMultipleFiles(string filter)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            // With Multiselect on, the user can pick several files, and the list holds every
            // selected path.
            fileDialog.Multiselect = true;
            fileDialog.Filter = filter;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                return fileDialog.FileNames.ToList();
            }
            return null;
        }

        public static string SelectSingleFile(string filter)
        {
            // Must be called on the UI thread because ShowDialog blocks it until the user closes
            // the dialog.
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = filter;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                return fileDialog.FileName;
            }
            return null;
        }
    }
}
