// Stand-in for the SharpDX Toolkit renderer: vertex layouts and the toolkit's vertex types; no input layout is created on a device.
using System;
using System.Runtime.InteropServices;
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    public struct VertexElement
    {
        public VertexElement(string semanticName, int semanticIndex, Format format, int alignedByteOffset = -1)
        {
        }

        public static VertexElement Position<T>(int semanticIndex, int alignedByteOffset = -1) where T : struct
        {
            return new VertexElement("POSITION", semanticIndex, FormatOf<T>(), alignedByteOffset);
        }

        public static VertexElement PositionTransformed<T>(int semanticIndex, int alignedByteOffset = -1) where T : struct
        {
            return new VertexElement("SV_POSITION", semanticIndex, FormatOf<T>(), alignedByteOffset);
        }

        public static VertexElement Normal<T>(int semanticIndex, int alignedByteOffset = -1) where T : struct
        {
            return new VertexElement("NORMAL", semanticIndex, FormatOf<T>(), alignedByteOffset);
        }

        public static VertexElement Color<T>(int semanticIndex, int alignedByteOffset = -1) where T : struct
        {
            return new VertexElement("COLOR", semanticIndex, FormatOf<T>(), alignedByteOffset);
        }

        public static VertexElement BlendIndices<T>(int semanticIndex, int alignedByteOffset = -1) where T : struct
        {
            return new VertexElement("BLENDINDICES", semanticIndex, FormatOf<T>(), alignedByteOffset);
        }

        public static VertexElement TextureCoordinate<T>(int semanticIndex, int alignedByteOffset = -1) where T : struct
        {
            return new VertexElement("TEXCOORD", semanticIndex, FormatOf<T>(), alignedByteOffset);
        }

        public static VertexElement TextureCoordinate(int semanticIndex, Format format, int alignedByteOffset = -1)
        {
            return new VertexElement("TEXCOORD", semanticIndex, format, alignedByteOffset);
        }

        private static Format FormatOf<T>() where T : struct
        {
            var type = typeof(T);
            if (type == typeof(Vector2)) return Format.R32G32_Float;
            if (type == typeof(Vector3)) return Format.R32G32B32_Float;
            if (type == typeof(Vector4) || type == typeof(Color4)) return Format.R32G32B32A32_Float;
            if (type == typeof(Color)) return Format.R8G8B8A8_UNorm;
            if (type == typeof(float)) return Format.R32_Float;
            if (type == typeof(int)) return Format.R32_SInt;
            if (type == typeof(uint)) return Format.R32_UInt;
            throw new NotSupportedException(type.Name);
        }
    }

    public sealed class VertexBufferLayout
    {
        private VertexBufferLayout()
        {
        }

        public static VertexBufferLayout New(int slot, VertexElement[] elements, int instanceCount = 0)
        {
            return new VertexBufferLayout();
        }
    }

    public sealed class VertexInputLayout
    {
        private VertexInputLayout()
        {
        }

        public static VertexInputLayout New(int slot, params VertexElement[] elements)
        {
            return New(VertexBufferLayout.New(slot, elements));
        }

        public static VertexInputLayout New(params VertexBufferLayout[] layouts)
        {
            return new VertexInputLayout();
        }

        /// <summary>
        /// The layout of a vertex type; the stand-in reads no element attributes, so the layout lists no elements.
        /// </summary>
        public static VertexInputLayout New<T>(int slot) where T : struct
        {
            return New(slot, new VertexElement[0]);
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }
    }
}
