using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Reads Truevision TGA images (true-colour 24/32-bit and 8-bit grey, plain or run-length
/// encoded) into 32-bit ARGB bitmaps.
/// </summary>
internal static class BitmapLoader
{
    public static Bitmap LoadTargaImage(string path)
    {
        byte[] file = File.ReadAllBytes(path);
        int idLength = file[0];
        int colorMapType = file[1];
        int imageType = file[2];
        int width = BitConverter.ToUInt16(file, 12);
        int height = BitConverter.ToUInt16(file, 14);
        int bytesPerPixel = file[16] / 8;
        bool topDown = (file[17] & 0x20) != 0;
        if (colorMapType != 0 || (imageType & ~8) != 2 && (imageType & ~8) != 3 || bytesPerPixel != 1 && bytesPerPixel != 3 && bytesPerPixel != 4)
        {
            throw new NotSupportedException("TGA image type " + imageType + " with " + file[16] + " bits per pixel");
        }
        int position = 18 + idLength;
        bool runLength = (imageType & 8) != 0;

        // Pixels are gathered as B, G, R, A bytes, the memory order of Format32bppArgb.
        byte[] pixels = new byte[width * height * 4];
        int pixel = 0;
        while (pixel < width * height)
        {
            int count = 1;
            bool repeat = false;
            if (runLength)
            {
                int header = file[position++];
                count = (header & 0x7F) + 1;
                repeat = (header & 0x80) != 0;
            }
            for (int i = 0; i < count && pixel < width * height; i++, pixel++)
            {
                int source = position;
                if (!repeat || i == count - 1)
                {
                    position += bytesPerPixel;
                }
                int row = pixel / width;
                int target = ((topDown ? row : height - 1 - row) * width + pixel % width) * 4;
                if (bytesPerPixel == 1)
                {
                    pixels[target] = pixels[target + 1] = pixels[target + 2] = file[source];
                    pixels[target + 3] = 255;
                }
                else
                {
                    pixels[target] = file[source];
                    pixels[target + 1] = file[source + 1];
                    pixels[target + 2] = file[source + 2];
                    pixels[target + 3] = bytesPerPixel == 4 ? file[source + 3] : (byte)255;
                }
            }
        }

        Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        for (int row = 0; row < height; row++)
        {
            Marshal.Copy(pixels, row * width * 4, data.Scan0 + row * data.Stride, width * 4);
        }
        bitmap.UnlockBits(data);
        return bitmap;
    }
}
