using System.IO;
using System.Windows;
using System.Windows.Forms;

/// <summary>
/// Shows the Windows Forms file dialogs for WPF windows and remembers, for the current user, the
/// folder last used in a file or folder dialog, so the next dialog starts there.
/// </summary>
public static class FileDialogHelper
{
    private const string LastDirectoryKey = "LastDirectory";

    public static string GetLastDirectory()
    {
        return cytaRia.RegistryHelper.RestoreStringValue(LastDirectoryKey, string.Empty);
    }

    /// <summary>
    /// Takes a folder or a file; for a file its folder is remembered.
    /// </summary>
    public static void SaveLastDirectory(string path)
    {
        string directory = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
        cytaRia.RegistryHelper.StoreValueForCurrentUser(LastDirectoryKey, directory ?? string.Empty);
    }

    /// <summary>
    /// The dialog starts in the file's folder, or in the remembered one when the name has no
    /// folder, with the file's name filled in.
    /// </summary>
    public static void SetInitialFileName(FileDialog dialog, string fileName)
    {
        string directory = Path.GetDirectoryName(fileName);
        dialog.InitialDirectory = string.IsNullOrEmpty(directory) ? GetLastDirectory() : directory;
        dialog.FileName = Path.GetFileName(fileName);
    }

    public static bool? ShowFileDialog(FileDialog dialog, Window owner)
    {
        if (string.IsNullOrEmpty(dialog.InitialDirectory))
        {
            dialog.InitialDirectory = GetLastDirectory();
        }

        bool? result = DialogHelper.ShowCommonDialog(dialog, owner);
        if (result.GetValueOrDefault())
        {
            SaveLastDirectory(dialog.FileName);
        }
        return result;
    }
}
