// Stand-in for the SharpAvi library (not served by the registry): a four-character code.
using System;
using System.Text;

namespace SharpAvi
{
    public struct FourCC : IEquatable<FourCC>
    {
        private readonly uint value;

        public FourCC(uint value)
        {
            this.value = value;
        }

        public FourCC(string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (value.Length > 4) throw new ArgumentException("A four-character code has at most four characters.", nameof(value));
            var bytes = Encoding.ASCII.GetBytes(value.PadRight(4, ' '));
            this.value = BitConverter.ToUInt32(bytes, 0);
        }

        public static implicit operator FourCC(uint value) => new FourCC(value);

        public static implicit operator FourCC(string value) => new FourCC(value);

        public static explicit operator uint(FourCC value) => value.value;

        public static bool operator ==(FourCC a, FourCC b) => a.value == b.value;

        public static bool operator !=(FourCC a, FourCC b) => a.value != b.value;

        public bool Equals(FourCC other) => value == other.value;

        public override bool Equals(object obj) => obj is FourCC other && Equals(other);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => Encoding.ASCII.GetString(BitConverter.GetBytes(value));
    }

    /// <summary>Codec identifiers written into the stream headers.</summary>
    public static class CodecIds
    {
        /// <summary>Uncompressed RGB frames (BI_RGB).</summary>
        public static readonly FourCC Uncompressed = new FourCC(0u);
        public static readonly FourCC MotionJpeg = new FourCC("MJPG");
        public static readonly FourCC DivX = new FourCC("DIVX");
        public static readonly FourCC Xvid = new FourCC("XVID");
        public static readonly FourCC X264 = new FourCC("X264");
        public static readonly FourCC MicrosoftMpeg4V2 = new FourCC("MP42");
        public static readonly FourCC MicrosoftMpeg4V3 = new FourCC("MP43");
    }

    public enum BitsPerPixel
    {
        Bpp1 = 1,
        Bpp4 = 4,
        Bpp8 = 8,
        Bpp16 = 16,
        Bpp24 = 24,
        Bpp32 = 32,
    }
}
