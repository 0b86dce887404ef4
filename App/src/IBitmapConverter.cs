/// <summary>
/// Converts a width-by-height byte image, reporting its format and bitmap info.
/// </summary>
public interface IBitmapConverter
{
    cytaRia.Imaging.BitmapFormat GetFormat();
    int Convert(byte[] source, int width, int height, byte[] destination, out cytaRia.Imaging.BitmapInfo info);
}
