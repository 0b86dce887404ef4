// Stand-in for the SharpDX Toolkit renderer: the description of a texture.
using System;
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    public struct TextureDescription
    {
        public int Width;
        public int Height;
        public int Depth;
        public int ArraySize;
        public int MipLevels;
        public PixelFormat Format;
        public TextureFlags Flags;
        public ResourceUsage Usage;
    }

    [Flags]
    public enum TextureFlags
    {
        None = 0,
        ShaderResource = 1,
        RenderTarget = 2,
        UnorderedAccess = 4,
    }
}
