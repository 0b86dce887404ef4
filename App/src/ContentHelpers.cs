/*
 * Utility helpers for loading content: splitting text into tokens, parsing numbers independently
 * of locale, and turning image files or solid colours into immutable shader-resource textures.
 * Both the file loader and the colour factories build an Image and pass it to a private overload,
 * which creates the GPU texture and copies the image Tag onto it. When a file load fails, a 1x1
 * gray image stands in, and its Tag records the path and the reason. TGA files take a separate
 * route through a bitmap loader and raw bytes.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;

internal static class ContentHelpers
{
    private static readonly char[] _separators;
    private static readonly HashSet<string> _supportedExtensions;

    public static string[] SplitOnSeparators(this string text)
    {
        return text.Split(_separators, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Splits on whitespace outside double quotes and unquotes each token. For example, a "b c" d
    /// yields a, b c and d. A quote preceded by a backslash does not toggle quoting. Runs of
    /// whitespace, and whitespace at the start or end, produce no empty tokens, because previous
    /// starts as whitespace and a token is added only after a non-whitespace character. An empty
    /// string returns an empty array.
    /// </summary>
    public static string[] SplitCommandLine(this string text)
    {
        var parts = new List<string>();
        int lastSplit = -1;
        char previous = '\n';
        bool inQuotes = false;
        for (int i = 0; i < text.Length; i++)
        {
            char current = text[i];
            if (current == '"')
            {
                if (previous != '\\')
                    inQuotes = !inQuotes;
            }
            else if (!inQuotes && char.IsWhiteSpace(current))
            {
                // Only a whitespace character that ends a token adds a part. lastSplit still moves
                // on every whitespace character, so the next token starts after it.
                if (!char.IsWhiteSpace(previous))
                    parts.Add(Unquote(text.Substring(lastSplit + 1, i - lastSplit - 1)));
                lastSplit = i;
            }
            previous = current;
        }

        // Adds the trailing token. It is skipped when the text ends in whitespace, because
        // lastSplit then equals the last index.
        if (lastSplit < text.Length - 1)
            parts.Add(Unquote(text.Substring(lastSplit + 1, text.Length - lastSplit - 1)));

        return parts.ToArray();
    }

    private static string Unquote(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        // Removes a leading quote, and a trailing quote only if one was present at the start, so
        // an unmatched trailing quote stays.
        if (text[0] == '"')
        {
            text = text.Substring(1);
            if (text.Length > 0 && text[text.Length - 1] == '"')
                text = text.Substring(0, text.Length - 1);
        }

        return text.Replace(ResourceStrings4.GetString(-194546961), ResourceStrings4.GetString(-194546952));
    }

    public static float ParseFloat(string text)
    {
        // Uses the invariant culture so "1.5" parses the same on every system locale. Malformed
        // input throws rather than returning a default.
        return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat);
    }

    public static int ParseInt(string text)
    {
        return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat);
    }

    public static Texture2D LoadTexture(GraphicsDevice graphicsDevice, string texturePath)
    {
        // The extension is lowercased before the lookup, so the set is compared against lowercase
        // forms.
        var extension = System.IO.Path.GetExtension(texturePath).ToLowerInvariant();
        bool validTextureFormat = _supportedExtensions.Contains(extension);
        bool validTextureFile = System.IO.File.Exists(texturePath);

        Image image = null;
        string loadError = null;
        // An unsupported extension is reported before a missing file. A file that exists but fails
        // to decode falls through with image still null.
        if(validTextureFormat && validTextureFile)
        {
            try
            {
                // TGA returns directly, but an exception from it is still caught below and yields
                // the gray fallback.
                if (extension == ".tga")
                    return LoadTgaTexture(graphicsDevice, texturePath);

                image = Image.Load(texturePath);
            }
            catch(Exception exception)
            {
                loadError = exception.Message;
            }
        }
        else if(!validTextureFormat)
        {
            loadError = "File extension is not valid for the file format";
        }
        else
        {
            loadError = "File could not be found";
        }

        if (image == null)
        {
            // Every failure path reaches here, so callers always receive a texture and can read
            // the reason from its Tag.
            image = CreateColorImage(Color.Gray);
            image.Tag = String.Format("Image \"{0}\" was exception \"{1}\", colored gray.", texturePath, loadError);
        }

        return LoadTexture(graphicsDevice, image);
    }

    /// <summary>
    /// Loads a Texture2D from a gray scale or color image
    /// </summary>
    private static Texture2D LoadTexture(GraphicsDevice graphicsDevice, Image image)
    {
        var flags = TextureFlags.ShaderResource;
        // Immutable usage means the pixel data cannot be updated after creation.
        var texture2D = GraphicsExtensions.CreateTextureFromImage(graphicsDevice, image, flags, SharpDX.Direct3D11.ResourceUsage.Immutable);
        texture2D.Tag = image.Tag;
        return texture2D;
    }

    private static Image CreateColorImage(Color color)
    {
        var colorArray = new[]{ color };
        // Creates a 1x1 RGBA8 image, and the colour is written only to mip level 0 of array slice
        // 0.
        var tex = Image.New2D(1, 1, MipMapCount.Auto, PixelFormats2.Rgba8Unorm, 1);
        tex.GetPixelBuffer(0, 0).SetPixels(colorArray, 0);
        return tex;
    }

    /// <summary>
    /// Creates a mipmapped texture with a single gray color for all mip levels
    /// </summary>
    /// <param name="graphicsDevice">The device onto which to create the texture</param>
    public static Texture2D CreateGrayTexture(GraphicsDevice graphicsDevice)
    {
        return LoadTexture(graphicsDevice, CreateColorImage(Color.Gray));
    }

    /// <summary>
    /// Creates a mipmapped texture with a single color for all mip levels
    /// </summary>
    /// <param name="graphicsDevice">The device onto which to create the texture</param>
    /// <param name="color">The single value for the texture</param>
    public static Texture2D CreateColorTexture(GraphicsDevice graphicsDevice, Vector4 color)
    {
        return LoadTexture(graphicsDevice, CreateColorImage(new Color(color)));
    }

    /// <summary>
    /// Locks the bitmap as 32bpp ARGB. In memory that format is stored in B, G, R, A byte order,
    /// which matches the B8G8R8A8 texture format.
    /// </summary>
    private static Texture2D LoadTgaTexture(GraphicsDevice device, string texturePath)
    {
        var bitmap = BitmapLoader.LoadTargaImage(texturePath);

        // The buffer holds four bytes per pixel.
        var data = new byte[bitmap.Width * bitmap.Height * 4];
        var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, data, 0, data.Length);

        var flags = TextureFlags.ShaderResource;
        return GraphicsExtensions.CreateTextureFromBytes(device, bitmap.Width, bitmap.Height, PixelFormat.B8G8R8A8.UNorm, data, flags, SharpDX.Direct3D11.ResourceUsage.Immutable);
    }
}
