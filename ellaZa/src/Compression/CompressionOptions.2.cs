/*
 * Holds the chosen compression method and JPEG quality. Quality starts at 70 and the method at
 * None. The minimum and maximum quality are published as fields, and the JpegQuality setter stores
 * whatever it is given.
 */
using ComponentModel = System.ComponentModel;

namespace ellaZa.Compression
{
    internal class CompressionOptions
    {
        public static readonly int MinJpegQuality = 30;
        public static readonly int MaxJpegQuality = 100;
        public static readonly int DefaultJpeqQuality = 70;

        /// <summary>
        /// Defaults to CompressionMethod.None, the enum's zero value.
        /// </summary>
        private CompressionMethod compressionMethod;
        private int jpegQuality = DefaultJpeqQuality;

        /// <summary>
        /// Returns a fresh instance on each access, so changing one result never affects another.
        /// </summary>
        public static CompressionOptions None => new CompressionOptions();

        public CompressionMethod CompressionMethod
        {
            get
            {
                return compressionMethod;
            }

            set
            {
                compressionMethod = value;
            }
        }

        public int JpegQuality
        {
            get
            {
                return jpegQuality;
            }

            set
            {
                jpegQuality = value;
            }
        }
    }
}
