/*
 * Holds the chosen compression method and a JPEG quality, starting at CompressionMethod.None and
 * DefaultJpeqQuality (70).
 */
namespace ellaZa.Compression
{
    public class CompressionOptions
    {
        public static readonly int MinJpegQuality = 30;
        public static readonly int MaxJpegQuality = 100;
        public static readonly int DefaultJpeqQuality = 70;

        public static CompressionOptions None
        {
            // Builds a fresh instance on every read, so changes made to one returned value never
            // reach later callers of None.
            get { return new CompressionOptions(); }
        }

        private CompressionMethod compressionMethod = CompressionMethod.None;

        public CompressionMethod CompressionMethod
        {
            get { return compressionMethod; }
            set { compressionMethod = value; }
        }

        public int JpegQuality
        {
            get { return jpegQuality; }
            set { jpegQuality = value; }
        }

        private int jpegQuality = DefaultJpeqQuality;
    }
}
