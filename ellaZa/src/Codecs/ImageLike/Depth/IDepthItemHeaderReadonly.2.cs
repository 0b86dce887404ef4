using velveMex;

namespace ellaZa.Codecs.ImageLike.Depth
{
    /// <summary>
    /// Read-only header for depth items, adding the mapping from depth to color space.
    /// </summary>
    public interface IDepthItemHeaderReadonly : IImageLikeItemHeaderReadonly
    {
        /// <summary>
        /// Identifies a move from depth target space to color target space.
        /// We need it since decoded bitmap may differ from requested output bitmap, e.g. they may have different sizes.
        /// </summary>
        IDepthToColorApproximation DepthToColorApproximation { get; }
    }
}
