/*
 * Contract exposing a BackgroundData and a Restore call from a source byte array into a
 * destination array.
 */
using ellaZa.Codecs.ImageLike;

namespace ellaZa.Background
{
    public interface IBackgroundRestorer
    {
        BackgroundData Background { get; }

        void Restore(byte[] srcData, byte[] dstData);
    }
}
