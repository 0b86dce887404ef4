/// <summary>
/// Pairs a dynamic shader-resource texture with a byte copy of its pixels. One constructor copies
/// the pixels out of an existing texture and uploads them, the other starts from a size, format and
/// optional byte array. SetPixelData replaces the copy and uploads it at once, and the implicit
/// conversion lets the object stand in for its texture.
/// </summary>
public sealed class TextureBuffer : System.IDisposable
{
    private byte[] pixelData;
    private readonly SharpDX.Toolkit.Graphics.Texture2D texture;
    public TextureBuffer(SharpDX.Toolkit.Graphics.Texture2DBase a)
    {
        int count = GetBytesPerPixel(a.Format);
        texture = GraphicsExtensions.CreateTextureArray(a.GraphicsDevice, a.Width, a.Height, a.Format, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
        // Width times height times bytes per pixel: 256 by 128 in a 4-byte format needs 131072
        // bytes.
        pixelData = new byte[a.Width * a.Height * count];
        a.GetData(pixelData);
        UploadPixels();
    }
    public TextureBuffer(SharpDX.Toolkit.Graphics.GraphicsDevice device, int width, int height, SharpDX.Toolkit.Graphics.PixelFormat format, byte[] data)
    {
        texture = GraphicsExtensions.CreateTextureArray(device, width, height, format, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
        int num = GetBytesPerPixel(format);
        // With null data no pixel array exists, so GetPixelData returns null and CopyPixelsTo
        // throws until SetPixelData runs.
        if (data != null)
        {
            pixelData = new byte[width * height * num];
            SetPixelData(data);
        }
    }
    public int GetWidth()
    {
        return texture.Width;
    }
    public int GetHeight()
    {
        return texture.Height;
    }
    public static implicit operator SharpDX.Toolkit.Graphics.Texture2D(TextureBuffer a)
    {
        if (a == null)
        {
            return null;
        }
        return a.texture;
    }
    public void Dispose()
    {
        texture.Dispose();
    }
    private int GetBytesPerPixel(SharpDX.Toolkit.Graphics.PixelFormat a)
    {
        int result;
        if (a == PixelFormats2.Rgba8Unorm || a == PixelFormats2.Bgrx8Unorm || a == PixelFormats2.R32Float)
        {
            result = 4;
        }
        else if (a == PixelFormats2.Rgba32Float)
        {
            result = 16;
        }
        else
        {
            if (!(a == PixelFormats2.Rgba16Float))
            {
                // Only the five listed formats have a size; any other format throws, which also
                // stops either constructor.
                throw new System.NotSupportedException();
            }
            result = 8;
        }
        return result;
    }
    private void UploadPixels()
    {
        if (texture != null)
        {
            texture.SetData(pixelData);
        }
    }
    public void CopyPixelsTo(byte[] a)
    {
        pixelData.CopyTo(a, 0);
    }
    public byte[] GetPixelData()
    {
        // Returns the held array itself; edits to it reach the texture only through a later
        // SetPixelData.
        return pixelData;
    }
    public void SetPixelData(byte[] a)
    {
        pixelData = new byte[a.Length];
        a.CopyTo(pixelData, 0);
        texture.SetData(pixelData);
    }
}
