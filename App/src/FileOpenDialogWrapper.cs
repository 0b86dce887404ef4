/// <summary>
/// Wraps a Windows Forms open-file dialog with fixed settings and shows it over a WPF window
/// through FileDialogHelper. The Create factories fill the filter and default extension from a
/// single file type or a group, and set a title only when one is given. Callers should dispose the
/// wrapper, which disposes the dialog.
/// </summary>
public sealed class FileOpenDialogWrapper : System.IDisposable
{
    private readonly System.Windows.Forms.OpenFileDialog dialog;

    public FileOpenDialogWrapper()
    {
        System.Windows.Forms.OpenFileDialog v;
        v = new System.Windows.Forms.OpenFileDialog();
        // Only existing files can be confirmed; shortcuts resolve to their targets, and the
        // working directory is restored after the dialog closes.
        v.CheckFileExists = true;
        v.RestoreDirectory = true;
        v.SupportMultiDottedExtensions = true;
        v.AutoUpgradeEnabled = true;
        v.DereferenceLinks = true;
        v.ShowHelp = false;
        v.ValidateNames = true;
        dialog = v;
    }

    public static FileOpenDialogWrapper Create(cytaRia.FileType fileType, string title)
    {
        FileOpenDialogWrapper v1;
        v1 = new FileOpenDialogWrapper();
        v1.SetFilter(fileType.FileDialogFilter);
        v1.SetDefaultExtension(fileType.Extension);
        // A null or empty title leaves the dialog's default caption.
        if (!string.IsNullOrEmpty(title))
        {
            v1.Title = title;
        }

        return v1;
    }

    public static FileOpenDialogWrapper Create<T>(cytaRia.FileTypesGroupOfT<T> fileTypesGroupOfT, string title) where T : cytaRia.FileType
    {
        FileOpenDialogWrapper v1;
        v1 = new FileOpenDialogWrapper();
        v1.SetFilter(fileTypesGroupOfT.OpenFileDialogFilter);
        // The default extension comes from the group's first file type, while the filter covers
        // the whole group.
        v1.SetDefaultExtension(fileTypesGroupOfT[0].Extension);
        if (!string.IsNullOrEmpty(title))
        {
            v1.Title = title;
        }

        return v1;
    }

    public void Dispose()
    {
        dialog.Dispose();
    }

    public string GetFileName()
    {
        return dialog.FileName;
    }

    public void SetInitialDirectory(string fileName)
    {
        // Hands the given name to FileDialogHelper, which sets up the dialog's starting location
        // from it.
        FileDialogHelper.SetInitialFileName(dialog, fileName);
    }

    public string Title
    {
        get
        {
            return dialog.Title;
        }

        set
        {
            dialog.Title = value;
        }
    }

    public string GetFilter()
    {
        return dialog.Filter;
    }

    public void SetFilter(string value)
    {
        dialog.Filter = value;
    }

    public string GetDefaultExtension()
    {
        return dialog.DefaultExt;
    }

    public void SetDefaultExtension(string value)
    {
        dialog.DefaultExt = value;
    }

    public System.Nullable<bool> ShowDialog(System.Windows.Window window)
    {
        // Returns a nullable result in the style of WPF dialogs; a file name is only meaningful
        // after a true result.
        return FileDialogHelper.ShowFileDialog(dialog, window);
    }
}
