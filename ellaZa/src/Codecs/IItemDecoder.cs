/*
 * Decodes a slice of a byte array into an output buffer, returning an int.
 */
namespace ellaZa.Codecs
{
    public interface IItemDecoder
    {
        int DecodeItem(byte[] data, int offset, int length, byte[] outBuffer);
    }
}
