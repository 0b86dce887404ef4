/*
 * Wraps a Windows Forms SaveFileDialog behind getters and setters and shows it over a WPF Window
 * through FileDialogHelper. The two Create factories set the filter, default extension, optional
 * title, extension appending and overwrite prompt. One takes a single file type; the other takes a
 * group, whose first entry supplies the default extension. The wrapper owns the dialog and
 * disposes it in Dispose, and GetFileName reads the chosen path once ShowDialog returns.
 */
using System;
using System.Windows;

using cytaRia;

public sealed class FileSaveDialogWrapper:IDisposable
{
    readonly System.Windows.Forms.SaveFileDialog Instance;

    public FileSaveDialogWrapper()
    {
        // The dialog restores the current directory after closing, checks that the path exists,
        // validates names and follows shortcut links.
        Instance=new System.Windows.Forms.SaveFileDialog()
        {
            RestoreDirectory=true,
            SupportMultiDottedExtensions=true,
            AutoUpgradeEnabled=true,
            CheckPathExists=true,
            DereferenceLinks=true,
            ShowHelp=false,
            ValidateNames=true,
        };
    }

    public static FileSaveDialogWrapper Create(cytaRia.FileType fileType, string title)
    {
        var dialog = new FileSaveDialogWrapper();
        dialog.SetFilter(fileType.FileDialogFilter);
        dialog.SetDefaultExt(fileType.Extension);
        // A null or empty title leaves the dialog's own default title.
        if (!string.IsNullOrEmpty(title))
        {
            dialog.Title = title;
        }
        dialog.SetAddExtension(true);
        dialog.SetOverwritePrompt(true);
        return dialog;
    }
    public static FileSaveDialogWrapper Create<T>(cytaRia.FileTypesGroupOfT<T> fileTypesGroup, string title) where T:cytaRia.FileType
    {
        var dialog = new FileSaveDialogWrapper();
        dialog.SetFilter(fileTypesGroup.SaveFileDialogFilter);
        // The group's first file type supplies the default extension, so the group needs at least
        // one entry.
        dialog.SetDefaultExt(fileTypesGroup[0].Extension);
        if (!string.IsNullOrEmpty(title))
        {
            dialog.Title = title;
        }
        dialog.SetAddExtension(true);
        dialog.SetOverwritePrompt(true);
        return dialog;
    }

    #region IDisposable Members

    public void Dispose()
    {
       Instance.Dispose();
    }

    #endregion

    public string GetFileName()
    {
        return Instance.FileName;
    }

    public void SetInitialDirectory(string path)
    {
        // Passes the path, together with the underlying dialog, to
        // FileDialogHelper.SetInitialFileName.
        FileDialogHelper.SetInitialFileName(Instance, path);
    }

    public string Title
    {
        get { return Instance.Title; }
        set { Instance.Title = value; }
    }

    public string GetFilter()
    {
        return Instance.Filter;
    }

    public void SetFilter(string value)
    {
        Instance.Filter = value;
    }

    public int GetFilterIndex()
    {
        return Instance.FilterIndex;
    }

    public void SetFilterIndex(int value)
    {
        Instance.FilterIndex = value;
    }

    public string GetDefaultExt()
    {
        return Instance.DefaultExt;
    }

    public void SetDefaultExt(string value)
    {
        Instance.DefaultExt = value;
    }

    public bool GetAddExtension()
    {
        return Instance.AddExtension;
    }

    public void SetAddExtension(bool value)
    {
        Instance.AddExtension = value;
    }

    public bool GetOverwritePrompt()
    {
        return Instance.OverwritePrompt;
    }

    public void SetOverwritePrompt(bool value)
    {
        Instance.OverwritePrompt = value;
    }

    public Nullable<bool> ShowDialog(Window window)
    {
        // Returns the nullable result from FileDialogHelper for the dialog shown over the given
        // window.
        return FileDialogHelper.ShowFileDialog(Instance, window);
    }
}
