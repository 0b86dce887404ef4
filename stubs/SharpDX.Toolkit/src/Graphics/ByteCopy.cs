// Stand-in for the SharpDX Toolkit renderer: copies between typed arrays and the byte stores of stand-in resources.
using System;
using System.Runtime.InteropServices;

namespace SharpDX.Toolkit.Graphics
{
    internal static class ByteCopy
    {
        public static void FromArray<T>(T[] source, int sourceOffsetInBytes, byte[] destination, int destinationOffset, int byteCount) where T : struct
        {
            byteCount = Math.Min(byteCount, destination.Length - destinationOffset);
            if (byteCount <= 0)
            {
                return;
            }

            var handle = GCHandle.Alloc(source, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject() + sourceOffsetInBytes, destination, destinationOffset, byteCount);
            }
            finally
            {
                handle.Free();
            }
        }

        public static void ToArray<T>(byte[] source, int sourceOffset, T[] destination, int destinationOffsetInBytes, int byteCount) where T : struct
        {
            byteCount = Math.Min(byteCount, source.Length - sourceOffset);
            if (byteCount <= 0)
            {
                return;
            }

            var handle = GCHandle.Alloc(destination, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(source, sourceOffset, handle.AddrOfPinnedObject() + destinationOffsetInBytes, byteCount);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
