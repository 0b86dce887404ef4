/*
 * Extends the image-like item header view with a BayerPattern and a non-nullable JPEG quality; the
 * Bayer alias only shortens the enum's namespace.
 */
using Bayer = ellaZa.Codecs.ImageLike.Color.Bayer;

namespace ellaZa.Codecs.ImageLike.Color.BayerJpeg
{
    public interface IBayerJpegItemHeaderReadonly : IImageLikeItemHeaderReadonly
    {
        Bayer.BayerPattern BayerPattern { get; }

        /// <summary>Jpeg subtype.</summary>
        int CompressionQualityFrom1To100 { get; }
    }
}
