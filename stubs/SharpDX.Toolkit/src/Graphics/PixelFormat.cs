// Stand-in for the SharpDX Toolkit renderer: a pixel format, a wrapper of the DXGI format.
using System;
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    public struct PixelFormat : IEquatable<PixelFormat>
    {
        public readonly Format Value;

        private PixelFormat(Format format)
        {
            Value = format;
        }

        public int SizeInBytes => FormatHelper.SizeOfInBytes(Value);

        public static readonly PixelFormat Unknown = new PixelFormat(Format.Unknown);

        public static class R16
        {
            public static readonly PixelFormat Float = new PixelFormat(Format.R16_Float);
        }

        public static class R16G16
        {
            public static readonly PixelFormat Float = new PixelFormat(Format.R16G16_Float);
        }

        public static class R16G16B16A16
        {
            public static readonly PixelFormat Float = new PixelFormat(Format.R16G16B16A16_Float);
        }

        public static class R32
        {
            public static readonly PixelFormat Float = new PixelFormat(Format.R32_Float);
        }

        public static class R32G32
        {
            public static readonly PixelFormat Float = new PixelFormat(Format.R32G32_Float);
        }

        public static class R32G32B32A32
        {
            public static readonly PixelFormat Float = new PixelFormat(Format.R32G32B32A32_Float);
        }

        public static class R8G8B8A8
        {
            public static readonly PixelFormat UNorm = new PixelFormat(Format.R8G8B8A8_UNorm);
            public static readonly PixelFormat SNorm = new PixelFormat(Format.R8G8B8A8_SNorm);
        }

        public static class B8G8R8A8
        {
            public static readonly PixelFormat UNorm = new PixelFormat(Format.B8G8R8A8_UNorm);
        }

        public static class B8G8R8X8
        {
            public static readonly PixelFormat UNorm = new PixelFormat(Format.B8G8R8X8_UNorm);
        }

        public static implicit operator Format(PixelFormat from) => from.Value;

        public static implicit operator PixelFormat(Format from) => new PixelFormat(from);

        public bool Equals(PixelFormat other) => Value == other.Value;

        public override bool Equals(object obj) => obj is PixelFormat other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();

        public static bool operator ==(PixelFormat left, PixelFormat right) => left.Equals(right);

        public static bool operator !=(PixelFormat left, PixelFormat right) => !left.Equals(right);
    }
}
