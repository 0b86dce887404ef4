/*
 * Enumerates compression choices with None as zero; Description attributes give display text for
 * Jpeg and BackgroundSubtraction only.
 */
using System.ComponentModel;

namespace ellaZa.Compression
{
    public enum CompressionMethod
    {
        None = 0,

        /// <summary>JPEG (lossy)</summary>
        [Description("JPEG")]
        Jpeg = 1,

        /// <summary>Background subtraction (lossless)</summary>
        [Description("Background subtraction")]
        BackgroundSubtraction = 2
    }
}
