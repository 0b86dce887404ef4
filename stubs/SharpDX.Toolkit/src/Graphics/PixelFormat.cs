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
