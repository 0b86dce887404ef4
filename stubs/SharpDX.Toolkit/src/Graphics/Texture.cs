// Stand-in for the SharpDX Toolkit renderer: textures keep their top-level pixels in managed memory, nothing is on a GPU.
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    public abstract class Texture : GraphicsResource
    {
        private byte[] data;

        protected Texture(GraphicsDevice device, TextureDescription description) : base(device)
        {
            Description = description;
        }

        public TextureDescription Description { get; }

        public int Width => Description.Width;

        public int Height => Description.Height;

        public int Depth => Description.Depth;

        public int ArraySize => Description.ArraySize;

        public int MipLevels => Description.MipLevels;

        public PixelFormat Format => Description.Format;

        public TextureFlags Flags => Description.Flags;

        public ResourceUsage Usage => Description.Usage;

        private byte[] Data => data ?? (data = new byte[Math.Max(1, Width) * Math.Max(1, Height) * Math.Max(1, Depth) * Format.SizeInBytes]);

        public void GetData<TData>(TData[] toData) where TData : struct
        {
            var handle = GCHandle.Alloc(toData, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(Data, 0, handle.AddrOfPinnedObject(), Math.Min(Data.Length, toData.Length * Utilities.SizeOf<TData>()));
            }
            finally
            {
                handle.Free();
            }
        }

        public void SetData<TData>(TData[] fromData) where TData : struct
        {
            var handle = GCHandle.Alloc(fromData, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject(), Data, 0, Math.Min(Data.Length, fromData.Length * Utilities.SizeOf<TData>()));
            }
            finally
            {
                handle.Free();
            }
        }
    }

    public abstract class Texture2DBase : Texture
    {
        protected Texture2DBase(GraphicsDevice device, TextureDescription description) : base(device, description)
        {
        }
    }

    public class Texture2D : Texture2DBase
    {
        protected internal Texture2D(GraphicsDevice device, TextureDescription description) : base(device, description)
        {
        }
    }
}
