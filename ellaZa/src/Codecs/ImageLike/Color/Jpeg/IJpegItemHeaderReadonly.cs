/*
 * Extends the image-like item header view with a JPEG quality that may be null.
 */
namespace ellaZa.Codecs.ImageLike.Color.Jpeg
{
    public interface IJpegItemHeaderReadonly : IImageLikeItemHeaderReadonly
    {
        int? CompressionQualityFrom1To100 { get; }
    }
}
