using System;
using System.Windows;
using System.Windows.Forms;
using SharpDX;

/// <summary>
/// A dialog that allows the user to select a color.
/// </summary>
public sealed class ColorPickerDialog : IDisposable
{
    private readonly ColorDialog colorDialog;

    /// <summary>
    /// Initializes a new instance of the <see cref="ColorPickerDialog"/> class.
    /// </summary>
    public ColorPickerDialog()
    {
        colorDialog = new ColorDialog
        {
            FullOpen = true,
            AnyColor = true
        };
    }

    public void Dispose()
    {
        colorDialog.Dispose();
    }

    public Color GetColor()
    {
        // SharpDX and System.Drawing colors both hold bytes, so channels copy across without
        // scaling; alpha is carried through as well.
        return new Color(colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B, colorDialog.Color.A);
    }

    public void SetColor(Color color)
    {
        // System.Drawing takes alpha first, so the SharpDX channels are reordered into ARGB here.
        colorDialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    /// <summary>
    /// Returns null or false when the user cancels, as the common-dialog helper reports it.
    /// </summary>
    public bool? ShowDialog(Window owner)
    {
        return DialogHelper.ShowCommonDialog(colorDialog, owner);
    }
}
