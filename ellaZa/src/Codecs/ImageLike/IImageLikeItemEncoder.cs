/*
 * Extends IItemEncoder with an ImageLikeItemTail exposed by the encoder.
 */
namespace ellaZa.Codecs.ImageLike
{
    public interface IImageLikeItemEncoder : IItemEncoder
    {
        ImageLikeItemTail Tail { get; }
    }
}
