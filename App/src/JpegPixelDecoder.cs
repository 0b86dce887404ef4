using System;
using System.Windows.Media.Imaging;
using cytaRia.Imaging;

/// <summary>
/// Decodes one JPEG frame from a byte range into a caller-supplied pixel buffer in the format
/// chosen at construction.
/// </summary>
internal sealed class JpegPixelDecoder : IBitmapConverter
{
    private readonly BitmapFormat format;

    public JpegPixelDecoder(BitmapFormat format = BitmapFormat.Bgr32)
    {
        this.format = format;
    }

    public BitmapFormat GetFormat()
    {
        return format;
    }

    public int Convert(byte[] data, int offset, int count, byte[] pixels, out BitmapInfo info)
    {
        BitmapSource bitmapSource;
        using System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(data, offset, count);
        // Only the first frame is used; IgnoreImageCache keeps repeated decodes from reusing a
        // cached image.
        BitmapFrame bitmapFrame = new JpegBitmapDecoder(memoryStream, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.None).Frames[0];
        bitmapSource = bitmapFrame;
        BitmapInfo bitmapInfo = new BitmapInfo
        {
            Width = bitmapSource.PixelWidth,
            Height = bitmapSource.PixelHeight,
            Format = format
        };
        info = bitmapInfo;
        // Conversion runs only when the decoded pixel format differs from the requested one.
        if (bitmapSource.Format != BitmapFormatMap.ToPixelFormat(format))
        {
            bitmapSource = new FormatConvertedBitmap(bitmapSource, BitmapFormatMap.ToPixelFormat(format), null, 0.0);
        }
        // The pixels buffer must hold at least info.ImageSizeInBytes bytes; rows are copied at
        // info.Stride.
        bitmapSource.CopyPixels(pixels, info.Stride, 0);
        return info.ImageSizeInBytes;
    }
}
