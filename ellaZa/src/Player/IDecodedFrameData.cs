/*
 * Extends ILockableBits with the image-like item header of the decoded frame.
 */
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Player
{
    public interface IDecodedFrameData : ILockableBits
    {
        IImageLikeItemHeaderReadonly ItemHeader { get; }
    }
}
