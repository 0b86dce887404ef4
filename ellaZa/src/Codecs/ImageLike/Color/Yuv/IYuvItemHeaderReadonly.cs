/*
 * Extends the image-like item header view with the item's YuvSampling.
 */
namespace ellaZa.Codecs.ImageLike.Color.Yuv
{
    public interface IYuvItemHeaderReadonly : IImageLikeItemHeaderReadonly
    {
        YuvSampling YuvSampling { get; }
    }
}
