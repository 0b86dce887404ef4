using ellaZa.Background;
using cytaRia.Imaging;

namespace ellaZa.Codecs.ImageLike
{
    /// <summary>Describes decoder for track items that are similar to bitmap.</summary>
    public interface IImageLikeItemDecoder : IItemDecoder
    {
        BitmapFormat BitmapFormat { get; }

        /// <summary>
        /// Background is null whenever subtraction is unsupported or unused.
        /// </summary>
        bool IsBackgroundSubtracted { get; }

        /// <summary>Returns null if background subtraction is not supported or not used.</summary>
        BackgroundData Background { get; }

        int ItemWidth { get; }

        int ItemHeight { get; }

        int ItemDataSizeInBytes { get; }

        /// <summary>
        /// Header and Tail expose the stored item metadata through read-only views.
        /// </summary>
        IImageLikeItemHeaderReadonly Header { get; }
        
        IImageLikeItemTailReadonly Tail { get; }
    }
}
