/*
 * Extends the image-like item header view with the item's BayerPattern.
 */
namespace ellaZa.Codecs.ImageLike.Color.Bayer
{
    public interface IBayerItemHeaderReadonly : IImageLikeItemHeaderReadonly
    {
        BayerPattern BayerPattern { get; }
    }
}
