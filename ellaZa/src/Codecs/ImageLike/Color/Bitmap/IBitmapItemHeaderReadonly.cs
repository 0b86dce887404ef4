/*
 * Extends the image-like item header view with the item's BitmapFormat.
 */
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike.Color.Bitmap
{
    public interface IBitmapItemHeaderReadonly : IImageLikeItemHeaderReadonly
    {
        BitmapFormat BitmapFormat { get; }
    }
}
