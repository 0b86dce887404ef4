/*
 * Compression choices are none, JPEG and background subtraction; None is zero and has no
 * description.
 */
using ComponentModel = System.ComponentModel;

namespace ellaZa.Compression
{
    public enum CompressionMethod
    {
        None,

        [ComponentModel.Description("JPEG")]
        Jpeg,

        [ComponentModel.Description("Background subtraction")]
        BackgroundSubtraction,
    }
}
