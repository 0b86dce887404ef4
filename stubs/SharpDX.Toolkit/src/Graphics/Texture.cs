// Stand-in for the SharpDX Toolkit renderer: textures keep their top-level pixels in managed memory, nothing is on a GPU.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    public enum ViewType
    {
        Single,
    }

    public abstract class Texture : GraphicsResource
    {
        private byte[] data;

        protected Texture(GraphicsDevice device, TextureDescription description) : base(device)
        {
            Description = description;
            RenderTargetView = new ViewSelector<RenderTargetView>();
        }

        public TextureDescription Description { get; }

        public int Width => Description.Width;

        public int Height => Description.Height;

        public int Depth => Description.Depth;

        public int ArraySize => Description.ArraySize;

        public int MipLevels => Description.MipLevels;

        public PixelFormat Format => Description.Format;

        public TextureFlags Flags => ((Description.BindFlags & BindFlags.ShaderResource) != 0 ? TextureFlags.ShaderResource : TextureFlags.None)
            | ((Description.BindFlags & BindFlags.RenderTarget) != 0 ? TextureFlags.RenderTarget : TextureFlags.None)
            | ((Description.BindFlags & BindFlags.UnorderedAccess) != 0 ? TextureFlags.UnorderedAccess : TextureFlags.None);

        public ResourceUsage Usage => Description.Usage;

        /// <summary>
        /// Views of parts of the texture; the stand-in has no views.
        /// </summary>
        public ViewSelector<RenderTargetView> RenderTargetView { get; }

        public static implicit operator ShaderResourceView(Texture from) => null;

        public static implicit operator UnorderedAccessView(Texture from) => null;

        public static explicit operator Surface(Texture from) => null;

        private int SliceSize => Math.Max(1, Width) * Math.Max(1, Height) * Math.Max(1, Depth) * Format.SizeInBytes;

        private byte[] Data => data ?? (data = new byte[SliceSize * Math.Max(1, ArraySize)]);

        public bool GetData<TData>(TData[] toData, int arraySlice = 0, int mipSlice = 0, bool doNotWait = false) where TData : struct
        {
            ByteCopy.ToArray(Data, arraySlice * SliceSize, toData, 0, Math.Min(SliceSize, toData.Length * Utilities.SizeOf<TData>()));
            return true;
        }

        public TData[] GetData<TData>(int arraySlice = 0, int mipSlice = 0) where TData : struct
        {
            var toData = new TData[SliceSize / Utilities.SizeOf<TData>()];
            GetData(toData, arraySlice, mipSlice);
            return toData;
        }

        /// <summary>
        /// A copy of this texture that the CPU can read.
        /// </summary>
        public Texture ToStaging()
        {
            var staging = new Texture2D(GraphicsDevice, Description.ToStagingDescription());
            Array.Copy(Data, staging.Data, Math.Min(Data.Length, staging.Data.Length));
            return staging;
        }

        /// <summary>
        /// Reads through a staging texture; the stand-in reads its own pixels.
        /// </summary>
        public bool GetData<TData>(Texture stagingTexture, TData[] toData, int arraySlice = 0, int mipSlice = 0, bool doNotWait = false) where TData : struct
        {
            return GetData(toData, arraySlice, mipSlice, doNotWait);
        }

        public void SetData<TData>(TData[] fromData, int arraySlice = 0, int mipSlice = 0, ResourceRegion? region = null) where TData : struct
        {
            ByteCopy.FromArray(fromData, 0, Data, arraySlice * SliceSize, Math.Min(SliceSize, fromData.Length * Utilities.SizeOf<TData>()));
        }

        public void SetData<TData>(GraphicsDevice device, TData[] fromData, int arraySlice = 0, int mipSlice = 0, ResourceRegion? region = null) where TData : struct
        {
            SetData(fromData, arraySlice, mipSlice, region);
        }

        public int GetSubResourceIndex(int arrayIndex, int mipIndex)
        {
            return arrayIndex * Math.Max(1, MipLevels) + mipIndex;
        }

        internal static TextureDescription Describe(int width, int height, int depth, MipMapCount mipCount, PixelFormat format, TextureFlags flags, int arraySize, ResourceUsage usage)
        {
            return new TextureDescription
            {
                Width = width,
                Height = height,
                Depth = depth,
                MipLevels = mipCount,
                Format = format,
                ArraySize = arraySize,
                SampleDescription = new SampleDescription(1, 0),
                Usage = usage,
                BindFlags = ((flags & TextureFlags.ShaderResource) != 0 ? BindFlags.ShaderResource : BindFlags.None)
                    | ((flags & TextureFlags.RenderTarget) != 0 ? BindFlags.RenderTarget : BindFlags.None)
                    | ((flags & TextureFlags.UnorderedAccess) != 0 ? BindFlags.UnorderedAccess : BindFlags.None),
                CpuAccessFlags = usage == ResourceUsage.Staging ? CpuAccessFlags.Read | CpuAccessFlags.Write : CpuAccessFlags.None,
            };
        }
    }

    /// <summary>
    /// Selects a view of a texture by view type, array slice and mip level.
    /// </summary>
    public sealed class ViewSelector<TView> where TView : class
    {
        public TView this[ViewType viewType, int arrayOrDepthSlice, int mipIndex] => null;
    }

    /// <summary>
    /// A number of mip levels, 0 standing for all of them.
    /// </summary>
    public struct MipMapCount
    {
        public static readonly MipMapCount Auto = new MipMapCount(0);

        public readonly int Count;

        public MipMapCount(int count)
        {
            Count = count;
        }

        public MipMapCount(bool allMipMaps)
        {
            Count = allMipMaps ? 0 : 1;
        }

        public static implicit operator int(MipMapCount mipMap) => mipMap.Count;

        public static implicit operator MipMapCount(int mipMapCount) => new MipMapCount(mipMapCount);

        public static implicit operator MipMapCount(bool allMipMaps) => new MipMapCount(allMipMaps);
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

        public static Texture2D New(GraphicsDevice device, Texture2DDescription description)
        {
            return new Texture2D(device, description);
        }

        /// <summary>
        /// Wraps a Direct3D texture; the stand-in takes its description only.
        /// </summary>
        public static Texture2D New(GraphicsDevice device, SharpDX.Direct3D11.Texture2D texture)
        {
            return new Texture2D(device, texture.Description);
        }

        public static Texture2D New(GraphicsDevice device, int width, int height, PixelFormat format, TextureFlags flags = TextureFlags.ShaderResource, int arraySize = 1, ResourceUsage usage = ResourceUsage.Default)
        {
            return New(device, width, height, false, format, flags, arraySize, usage);
        }

        public static Texture2D New(GraphicsDevice device, int width, int height, MipMapCount mipCount, PixelFormat format, TextureFlags flags = TextureFlags.ShaderResource, int arraySize = 1, ResourceUsage usage = ResourceUsage.Default)
        {
            return new Texture2D(device, Describe(width, height, 1, mipCount, format, flags, arraySize, usage));
        }

        public static Texture2D New<T>(GraphicsDevice device, int width, int height, PixelFormat format, T[] textureData, TextureFlags flags = TextureFlags.ShaderResource, ResourceUsage usage = ResourceUsage.Immutable) where T : struct
        {
            var texture = New(device, width, height, format, flags, 1, usage);
            texture.SetData(textureData);
            return texture;
        }

        public static Texture2D New(GraphicsDevice device, Image image, TextureFlags flags = TextureFlags.ShaderResource, ResourceUsage usage = ResourceUsage.Immutable)
        {
            var texture = New(device, image.Description.Width, image.Description.Height, image.Description.Format, flags, 1, usage);
            texture.SetData(image.Pixels);
            return texture;
        }
    }

    public class Texture1D : Texture
    {
        protected internal Texture1D(GraphicsDevice device, TextureDescription description) : base(device, description)
        {
        }

        public static Texture1D New<T>(GraphicsDevice device, int width, PixelFormat format, T[] textureData, TextureFlags flags = TextureFlags.ShaderResource, ResourceUsage usage = ResourceUsage.Immutable) where T : struct
        {
            var texture = new Texture1D(device, Describe(width, 1, 1, 1, format, flags, 1, usage));
            texture.SetData(textureData);
            return texture;
        }
    }

    public class RenderTarget2D : Texture2DBase
    {
        protected internal RenderTarget2D(GraphicsDevice device, TextureDescription description) : base(device, description)
        {
        }

        public static implicit operator RenderTargetView(RenderTarget2D from) => null;

        public static RenderTarget2D New(GraphicsDevice device, Texture2DDescription description)
        {
            return new RenderTarget2D(device, description);
        }

        public static RenderTarget2D New(GraphicsDevice device, int width, int height, PixelFormat format, TextureFlags flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource, int arraySize = 1)
        {
            return new RenderTarget2D(device, Describe(width, height, 1, 1, format, flags | TextureFlags.RenderTarget, arraySize, ResourceUsage.Default));
        }

        public static Texture2DDescription CreateDescription(GraphicsDevice device, int width, int height, PixelFormat format, TextureFlags flags = TextureFlags.RenderTarget | TextureFlags.ShaderResource, int arraySize = 1)
        {
            return Describe(width, height, 1, 1, format, flags | TextureFlags.RenderTarget, arraySize, ResourceUsage.Default);
        }

        public static Texture2DDescription CreateDescription(GraphicsDevice device, int width, int height, MSAALevel multiSampleCount, PixelFormat format, int arraySize = 1)
        {
            var description = CreateDescription(device, width, height, format, TextureFlags.RenderTarget, arraySize);
            description.SampleDescription = new SampleDescription((int)multiSampleCount, 0);
            return description;
        }
    }

    public enum MSAALevel
    {
        None = 1,
        X4 = 4,
    }

    /// <summary>
    /// The format of a depth buffer, a DXGI depth format.
    /// </summary>
    public struct DepthFormat : IEquatable<DepthFormat>
    {
        public static readonly DepthFormat None = new DepthFormat(SharpDX.DXGI.Format.Unknown);
        public static readonly DepthFormat Depth16 = new DepthFormat(SharpDX.DXGI.Format.D16_UNorm);
        public static readonly DepthFormat Depth32 = new DepthFormat(SharpDX.DXGI.Format.D32_Float);

        public readonly SharpDX.DXGI.Format Value;

        private DepthFormat(SharpDX.DXGI.Format value)
        {
            Value = value;
        }

        public static implicit operator SharpDX.DXGI.Format(DepthFormat from) => from.Value;

        public bool Equals(DepthFormat other) => Value == other.Value;

        public override bool Equals(object obj) => obj is DepthFormat other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();

        public static bool operator ==(DepthFormat left, DepthFormat right) => left.Equals(right);

        public static bool operator !=(DepthFormat left, DepthFormat right) => !left.Equals(right);
    }

    public class DepthStencilBuffer : Texture2DBase
    {
        protected internal DepthStencilBuffer(GraphicsDevice device, TextureDescription description, DepthFormat depthFormat) : base(device, description)
        {
            DepthFormat = depthFormat;
        }

        public DepthFormat DepthFormat { get; }

        public static implicit operator DepthStencilView(DepthStencilBuffer from) => null;

        public static DepthStencilBuffer New(GraphicsDevice device, int width, int height, Graphics.DepthFormat format, bool shaderResource = false, int arraySize = 1)
        {
            return new DepthStencilBuffer(device, Describe(width, height, 1, 1, format.Value, shaderResource ? TextureFlags.ShaderResource : TextureFlags.None, arraySize, ResourceUsage.Default), format);
        }

    }
}
