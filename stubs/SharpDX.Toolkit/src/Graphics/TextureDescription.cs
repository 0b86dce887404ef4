// Stand-in for the SharpDX Toolkit renderer: the description of a texture, as Direct3D describes it.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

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
        public SampleDescription SampleDescription;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;

        /// <summary>
        /// The same texture readable by the CPU: no binding, staging usage.
        /// </summary>
        public TextureDescription ToStagingDescription()
        {
            var description = this;
            description.BindFlags = BindFlags.None;
            description.CpuAccessFlags = CpuAccessFlags.Read | CpuAccessFlags.Write;
            description.Usage = ResourceUsage.Staging;
            description.OptionFlags = ResourceOptionFlags.None;
            return description;
        }

        public static implicit operator TextureDescription(Texture2DDescription description)
        {
            return new TextureDescription
            {
                Width = description.Width,
                Height = description.Height,
                Depth = 1,
                ArraySize = description.ArraySize,
                MipLevels = description.MipLevels,
                Format = description.Format,
                SampleDescription = description.SampleDescription,
                Usage = description.Usage,
                BindFlags = description.BindFlags,
                CpuAccessFlags = description.CpuAccessFlags,
                OptionFlags = description.OptionFlags,
            };
        }

        public static implicit operator Texture2DDescription(TextureDescription description)
        {
            return new Texture2DDescription
            {
                Width = description.Width,
                Height = description.Height,
                ArraySize = description.ArraySize,
                MipLevels = description.MipLevels,
                Format = description.Format,
                SampleDescription = description.SampleDescription,
                Usage = description.Usage,
                BindFlags = description.BindFlags,
                CpuAccessFlags = description.CpuAccessFlags,
                OptionFlags = description.OptionFlags,
            };
        }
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
