/// <summary>
/// Encodes bitmap bytes at a quality, reports a size per bitmap info, and decodes.
/// </summary>
internal interface IBitmapCodec
{
    int Encode(byte[] source, int sourceLength, cytaRia.Imaging.BitmapInfo info, int quality, byte[] destination);
    System.IntPtr GetMaxSize(cytaRia.Imaging.BitmapInfo info);
    int Decode(int length, byte[] destination);
}
