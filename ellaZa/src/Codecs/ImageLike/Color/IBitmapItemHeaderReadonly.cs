using ellaZa.Codecs.ImageLike.Color.Bitmap;
using ellaZa.Codecs.ImageLike.Contracts;

namespace ellaZa.Codecs.ImageLike.Color
{
    /// <summary> Represents read-only header of a bitmap item. </summary>

	public interface IBitmapItemHeaderReadonly : IImageLikeItemHeaderReadonly
	{
		/// <summary> Pixel format of the item's data. </summary>
		BitmapFormat BitmapFormat { get; }
	}
}
