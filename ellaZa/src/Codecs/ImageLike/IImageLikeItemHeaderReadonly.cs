/*
 * Base read-only view for Bayer, JPEG, YUV, bitmap and depth item headers: dimensions, optional
 * field-of-view angles and background data.
 */
using ellaZa.Background;

namespace ellaZa.Codecs.ImageLike
{
    public interface IImageLikeItemHeaderReadonly
    {
        int Width { get; }
        int Height { get; }

        double? HorizontalFovInDegrees { get; }
        double? VerticalFovInDegrees { get; }

        BackgroundData Background { get; }

        int ItemDataSizeInBytes { get; }
    }
}
