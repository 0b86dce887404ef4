/*
 * Contract exposing a BackgroundData and a Subtract call taking a source array, its length and a
 * destination array.
 */
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public interface IBackgroundSubtractor
    {
        BackgroundData Background { get; }

        void Subtract(byte[] srcData, int length, byte[] dstData);
    }
}
