// Stand-in for the K4AdotNet depth-sensor library (not served by the registry): an image held in a managed array.
using System;

namespace K4AdotNet.Sensor
{
    public sealed class Image : IDisposable
    {
        private readonly Array buffer;

        public Image(ImageFormat format, int widthPixels, int heightPixels)
            : this(format, widthPixels, heightPixels, new byte[widthPixels * heightPixels * BytesPerPixel(format)])
        {
        }

        private Image(ImageFormat format, int widthPixels, int heightPixels, Array buffer)
        {
            if (widthPixels <= 0) throw new ArgumentOutOfRangeException(nameof(widthPixels));
            if (heightPixels <= 0) throw new ArgumentOutOfRangeException(nameof(heightPixels));
            WidthPixels = widthPixels;
            HeightPixels = heightPixels;
            StrideBytes = widthPixels * BytesPerPixel(format);
            if (Buffer.ByteLength(buffer) < StrideBytes * heightPixels)
                throw new ArgumentException("The buffer is smaller than the image.", nameof(buffer));
            this.buffer = buffer;
        }

        /// <summary>An image over the caller's array: writes to the array show in the image and back.</summary>
        public static Image CreateFromArray<T>(T[] array, ImageFormat format, int widthPixels, int heightPixels)
            where T : struct
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            return new Image(format, widthPixels, heightPixels, array);
        }

        public int WidthPixels { get; }

        public int HeightPixels { get; }

        public int StrideBytes { get; }

        public int SizeBytes => StrideBytes * HeightPixels;

        public void CopyFrom(short[] source)
        {
            Buffer.BlockCopy(source, 0, buffer, 0, Math.Min(Buffer.ByteLength(source), SizeBytes));
        }

        internal int GetDepth(int x, int y)
        {
            int at = y * StrideBytes + x * 2;
            return Buffer.GetByte(buffer, at) | (Buffer.GetByte(buffer, at + 1) << 8);
        }

        internal uint GetPixel32(int x, int y)
        {
            int at = y * StrideBytes + x * 4;
            return (uint)(Buffer.GetByte(buffer, at) | (Buffer.GetByte(buffer, at + 1) << 8) | (Buffer.GetByte(buffer, at + 2) << 16) | (Buffer.GetByte(buffer, at + 3) << 24));
        }

        internal void SetPixel32(int x, int y, uint value)
        {
            int at = y * StrideBytes + x * 4;
            for (int i = 0; i < 4; i++, value >>= 8)
                Buffer.SetByte(buffer, at + i, (byte)value);
        }

        public void Dispose()
        {
        }

        private static int BytesPerPixel(ImageFormat format)
        {
            switch (format)
            {
                case ImageFormat.ColorBgra32:
                    return 4;
                default:
                    return 2;
            }
        }
    }
}
