using SharpDX.Toolkit.Graphics;

/// <summary>
/// Pixel formats used for textures.
/// </summary>
public sealed class PixelFormats2
{
    /// <summary>
    /// A four-component, 32-bit unsigned-normalized-integer format that supports 8 bits per channel, including alpha.
    /// </summary>
    public static readonly PixelFormat Rgba8Unorm = PixelFormat.R8G8B8A8.UNorm;

    /// <summary>
    /// A single-component, 32-bit floating-point format that supports 32 bits for the red channel.
    /// </summary>
    public static readonly PixelFormat R32Float = PixelFormat.R32.Float;

    /// <summary>
    /// A two-component, 64-bit floating-point format that supports 32 bits for the red channel and 32 bits for the green channel.
    /// </summary>
    public static readonly PixelFormat Rg32Float = PixelFormat.R32G32.Float;

    /// <summary>
    /// A four-component, 128-bit floating-point format that supports 32 bits per channel, including alpha.
    /// </summary>
    public static readonly PixelFormat Rgba32Float = PixelFormat.R32G32B32A32.Float;

    /// <summary>
    /// A single-component, 16-bit floating-point format that supports 16 bits for the red channel.
    /// </summary>
    public static readonly PixelFormat R16Float = PixelFormat.R16.Float;

    /// <summary>
    /// A two-component, 32-bit floating-point format that supports 16 bits for the red channel and 16 bits for the green channel.
    /// </summary>
    public static readonly PixelFormat Rg16Float = PixelFormat.R16G16.Float;

    /// <summary>
    /// A four-component, 64-bit floating-point format that supports 16 bits per channel, including alpha.
    /// </summary>
    public static readonly PixelFormat Rgba16Float = PixelFormat.R16G16B16A16.Float;

    /// <summary>
    /// A four-component, 32-bit unsigned-normalized-integer format in blue, green, red order with an unused fourth channel.
    /// </summary>
    public static readonly PixelFormat Bgrx8Unorm = PixelFormat.B8G8R8X8.UNorm;
}
