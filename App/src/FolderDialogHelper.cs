/*
 * Shows a folder browser for a WPF owner window, starting from the last remembered directory when
 * no path is set and remembering the selected path only when the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Shell;

public static class FolderDialogHelper
{
    public static bool? ShowFolderDialog(System.Windows.Forms.FolderBrowserDialog dialog, System.Windows.Window owner)
    {
        if (dialog == null)
        {
            throw new ArgumentNullException(ResourceStrings4.GetString(-194527357));
        }

        if (string.IsNullOrEmpty(dialog.SelectedPath))
        {
            dialog.SelectedPath = FileDialogHelper.GetLastDirectory();
        }

        bool? r = DialogHelper.ShowCommonDialog(dialog, owner);
        if (r.GetValueOrDefault())
        {
            FileDialogHelper.SaveLastDirectory(dialog.SelectedPath);
        }

        return r;
    }
}
