using velveMex;
using System;

internal static class TextureShiftWriter
{
    public static float DefaultScale = 7f;
    public static float DefaultThreshold()
    {
        return 0.3f;
    }
    /// <summary>
    /// Packs one RGBA float texel per pixel: X and Y offsets normalized by texture size, blue left
    /// at zero, alpha 1 marking a valid offset.
    /// </summary>
    public static void FillShiftTexture(SharpDX.Toolkit.Graphics.Texture2DBase texture2DBase, IDepthCorrectionShiftsTable source)
    {
        if (texture2DBase == null) throw new ArgumentNullException("texture2DBase");
        if (texture2DBase.Format != PixelFormats2.Rgba32Float) throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603378));
        // The table must match the texture exactly, since texels are written in table order with
        // no index mapping.
        if (source != null && source.Width != texture2DBase.Width) throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603373));
        if (source != null && source.Height != texture2DBase.Height) throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194603355));
        var data = new float[texture2DBase.Width * texture2DBase.Height * 4];
        if (source != null)
        {
            var pointer = 0;
            foreach (var shift in source.AsArray)
            {
                if (shift.HasValue)
                {
                    // Offsets become texture-coordinate fractions; a shift of 64 on a 640-wide
                    // texture gives 0.1.
                    data[pointer++] = (float)(shift.Value.X / texture2DBase.Width);
                    data[pointer++] = (float)(shift.Value.Y / texture2DBase.Height);
                    //Приравниваем shift[2] к 0: иначе при переходе в очень белое/черное пиксель переливается.
                    pointer++;
                    data[pointer++] = 1.0f;
                }
                else
                {
                    // Missing offsets leave all four channels zero, so alpha 0 marks the pixel as
                    // having no correction.
                    pointer += 4;
                }
            }
        }
        else
        {
            // With no table every texel gets zero offset and alpha 1, so every pixel counts as
            // valid but unshifted.
            for (int z = 3; z < data.Length; z += 4)
            {
                data[z] = 1.0f;
            }
        }
        texture2DBase.SetData(data);
    }
}
