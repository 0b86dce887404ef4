namespace cytaRia.Imaging
{
    using System.Reflection;

    /// <summary>
    /// Names are kept out of renaming, so the enum names stay as written.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "renaming"), Obfuscation(Exclude = true, Feature = "internalization")]
    public enum BitmapFormat
    {
        /// <summary>
        /// Not specified.
        /// </summary>
        Unknown,

        /// <summary>8 bits per pixel, grayscale.</summary>
        Gray8 = 8,

        /// <summary>
        /// 24 bits per pixel, RGB.
        /// </summary>
        Rgb24 = 8 * 3 | 1 << 0,

        /// <summary>
        /// 24 bits per pixel. BGR.
        /// </summary>
        Bgr24 = 8 * 3 | 2 << 0,

        /// <summary>
        /// 32 bits per pixel. The upper byte of each pixel is unused.
        /// </summary>
        Bgr32 = 8 << 2 | 2 << 0,
    }
}
