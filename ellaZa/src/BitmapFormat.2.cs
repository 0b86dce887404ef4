namespace ellaZa
{
    /// <summary>
    /// Possible bitmap image format
    /// </summary>
    public enum BitmapFormat
    {
        /// <summary>
        /// Values are explicit and not sequential, so they must be kept as written wherever a
        /// format is stored or sent as a number.
        /// </summary>
        Unknown = 0,
        Gray8 = 8,
        Rgb24 = 0x19,
        Bgr24 = 0x1A,
        Bgr32 = 0x22
    }
}
