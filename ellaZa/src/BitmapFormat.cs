/*
 * Enumerates pixel formats by explicit numbers, with Unknown as zero, the enum default.
 */
namespace ellaZa
{
    /// <summary>Pixel format</summary>
    public enum BitmapFormat
    {
        Unknown = 0,

        // Mono
        Gray8 = 8,

        // Color
        Rgb24 = 25,

        Bgr24 = 26,

        Bgr32 = 34
    }
}
