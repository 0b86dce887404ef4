// Stand-in for the SharpDX Toolkit renderer: buffers keep their bytes in managed memory, nothing is on a GPU.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SharpDX.Toolkit.Graphics
{
    [Flags]
    public enum BufferFlags
    {
        None = 0,
        ConstantBuffer = 1,
        IndexBuffer = 2,
        VertexBuffer = 4,
        ShaderResource = 16,
        UnorderedAccess = 32,
        StructuredBuffer = 64,
        StructuredAppendBuffer = UnorderedAccess | StructuredBuffer | 128,
    }

    public enum SetDataOptions
    {
        Discard,
        NoOverwrite,
    }

    public class Buffer : GraphicsResource
    {
        private readonly byte[] data;

        protected internal Buffer(GraphicsDevice device, BufferDescription description, BufferFlags bufferFlags, Format viewFormat) : base(device)
        {
            Description = description;
            BufferFlags = bufferFlags;
            data = new byte[Math.Max(0, description.SizeInBytes)];
        }

        public BufferDescription Description { get; }

        public BufferFlags BufferFlags { get; }

        public int SizeInBytes => Description.SizeInBytes;

        public int ElementSize => Description.StructureByteStride;

        public int ElementCount => ElementSize == 0 ? 0 : SizeInBytes / ElementSize;

        public static implicit operator UnorderedAccessView(Buffer from) => null;

        public static implicit operator ShaderResourceView(Buffer from) => null;

        public static Buffer New(GraphicsDevice device, BufferDescription description, Format viewFormat = Format.Unknown)
        {
            return new Buffer(device, description, ToFlags(description), viewFormat);
        }

        public static Buffer<T> New<T>(GraphicsDevice device, int elementCount, BufferFlags bufferFlags, ResourceUsage usage = ResourceUsage.Default) where T : struct
        {
            return new Buffer<T>(device, Describe(elementCount * Utilities.SizeOf<T>(), Utilities.SizeOf<T>(), bufferFlags, usage), bufferFlags, Format.Unknown);
        }

        public static Buffer<T> New<T>(GraphicsDevice device, T[] initialValue, BufferFlags bufferFlags, ResourceUsage usage = ResourceUsage.Default) where T : struct
        {
            var buffer = New<T>(device, initialValue.Length, bufferFlags, usage);
            buffer.SetData(initialValue);
            return buffer;
        }

        internal static BufferDescription Describe(int sizeInBytes, int elementSize, BufferFlags bufferFlags, ResourceUsage usage)
        {
            return new BufferDescription
            {
                SizeInBytes = sizeInBytes,
                StructureByteStride = elementSize,
                Usage = usage,
            };
        }

        private static BufferFlags ToFlags(BufferDescription description)
        {
            var flags = BufferFlags.None;
            if ((description.BindFlags & BindFlags.ConstantBuffer) != 0) flags |= BufferFlags.ConstantBuffer;
            if ((description.BindFlags & BindFlags.IndexBuffer) != 0) flags |= BufferFlags.IndexBuffer;
            if ((description.BindFlags & BindFlags.VertexBuffer) != 0) flags |= BufferFlags.VertexBuffer;
            if ((description.BindFlags & BindFlags.ShaderResource) != 0) flags |= BufferFlags.ShaderResource;
            if ((description.BindFlags & BindFlags.UnorderedAccess) != 0) flags |= BufferFlags.UnorderedAccess;
            return flags;
        }

        /// <summary>
        /// Copies <paramref name="elementCount"/> elements (all when 0) from <paramref name="startIndex"/> to
        /// <paramref name="offsetInBytes"/> in the buffer.
        /// </summary>
        public void SetData<TData>(TData[] fromData, int startIndex = 0, int elementCount = 0, int offsetInBytes = 0, SetDataOptions options = SetDataOptions.Discard) where TData : struct
        {
            var size = Utilities.SizeOf<TData>();
            var count = elementCount == 0 ? fromData.Length - startIndex : elementCount;
            ByteCopy.FromArray(fromData, startIndex * size, data, offsetInBytes, count * size);
        }

        public void SetData<TData>(GraphicsDevice device, TData[] fromData, int startIndex = 0, int elementCount = 0, int offsetInBytes = 0, SetDataOptions options = SetDataOptions.Discard) where TData : struct
        {
            SetData(fromData, startIndex, elementCount, offsetInBytes, options);
        }

        public void SetData<TData>(ref TData fromData, int offsetInBytes = 0, SetDataOptions options = SetDataOptions.Discard) where TData : struct
        {
            SetData(new[] { fromData }, 0, 1, offsetInBytes, options);
        }

        public void SetData<TData>(GraphicsDevice device, ref TData fromData, int offsetInBytes = 0, SetDataOptions options = SetDataOptions.Discard) where TData : struct
        {
            SetData(new[] { fromData }, 0, 1, offsetInBytes, options);
        }

        public void GetData<TData>(TData[] toData, int offsetInBytes = 0) where TData : struct
        {
            ByteCopy.ToArray(data, offsetInBytes, toData, 0, Math.Min(toData.Length * Utilities.SizeOf<TData>(), data.Length - offsetInBytes));
        }

        public void GetData<TData>(ref TData toData, int offsetInBytes = 0) where TData : struct
        {
            var one = new TData[1];
            GetData(one, offsetInBytes);
            toData = one[0];
        }

        public TData GetData<TData>() where TData : struct
        {
            var one = new TData[1];
            GetData(one);
            return one[0];
        }

        /// <summary>
        /// Reads through a staging buffer; the stand-in reads its own bytes.
        /// </summary>
        public void GetData<TData>(Buffer stagingBuffer, TData[] toData, int offsetInBytes = 0) where TData : struct
        {
            GetData(toData, offsetInBytes);
        }

        public static class Structured
        {
            public static Buffer New(GraphicsDevice device, int count, int elementSize, bool isUnorderedAccess = false)
            {
                var flags = BufferFlags.StructuredBuffer | BufferFlags.ShaderResource | (isUnorderedAccess ? BufferFlags.UnorderedAccess : BufferFlags.None);
                return new Buffer(device, Describe(count * elementSize, elementSize, flags, ResourceUsage.Default), flags, Format.Unknown);
            }

            public static Buffer<T> New<T>(GraphicsDevice device, int count, bool isUnorderedAccess = false) where T : struct
            {
                return Buffer.New<T>(device, count, BufferFlags.StructuredBuffer | BufferFlags.ShaderResource | (isUnorderedAccess ? BufferFlags.UnorderedAccess : BufferFlags.None));
            }

            public static Buffer<T> New<T>(GraphicsDevice device, T[] value, bool isUnorderedAccess = false) where T : struct
            {
                return Buffer.New(device, value, BufferFlags.StructuredBuffer | BufferFlags.ShaderResource | (isUnorderedAccess ? BufferFlags.UnorderedAccess : BufferFlags.None));
            }
        }

        public static class StructuredAppend
        {
            public static Buffer<T> New<T>(GraphicsDevice device, int count) where T : struct
            {
                return Buffer.New<T>(device, count, BufferFlags.StructuredAppendBuffer | BufferFlags.ShaderResource);
            }
        }

        public static class Vertex
        {
            public static Buffer<T> New<T>(GraphicsDevice device, T[] value, ResourceUsage usage = ResourceUsage.Immutable) where T : struct
            {
                return Buffer.New(device, value, BufferFlags.VertexBuffer, usage);
            }
        }

        public static class Index
        {
            public static Buffer<T> New<T>(GraphicsDevice device, T[] value, ResourceUsage usage = ResourceUsage.Immutable) where T : struct
            {
                return Buffer.New(device, value, BufferFlags.IndexBuffer, usage);
            }
        }
    }

    public class Buffer<T> : Buffer where T : struct
    {
        protected internal Buffer(GraphicsDevice device, BufferDescription description, BufferFlags bufferFlags, Format viewFormat) : base(device, description, bufferFlags, viewFormat)
        {
        }

        public T[] GetData()
        {
            var values = new T[ElementCount];
            GetData(values);
            return values;
        }
    }
}
