/*
 * Contract for encoding a byte array prefix into an output buffer, exposing TrackKind, an encoded
 * ItemHeader and ItemTail, and IsIdentical.
 */
using ellaZa.Format;

namespace ellaZa.Codecs
{
    public interface IItemEncoder
    {
        TrackKind TrackKind { get; }

        ItemHeader EncodedHeader { get; }

        ItemTail EncodedTail { get; }

        int EncodeItem(byte[] data, int length, byte[] outBuffer);

        bool IsIdentical { get; }
    }
}
