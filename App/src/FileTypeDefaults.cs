/*
 * Supplies one shared default FileType, built from two resource strings when the class is first
 * initialized.
 */
#region using

using cytaRia;
using evveTix.CharacterAnimation;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using SharpDX.Toolkit.Graphics;
using DBitmap = System.Drawing.Bitmap;
using SharpAvi;
using SharpAvi.Output;
using System.Windows.Media;
using Point = System.Windows.Point;
using SharpDX;
using evveTix;

#endregion

public static class FileTypeDefaults
{
    public static readonly FileType DefaultFileType = new FileType(ResourceStrings4.GetString(-194530870), ResourceStrings4.GetString(-194530860));
}
