/*
 * Rotates row-major 2D grids by a quarter turn either way, by a half turn, or not at all: ushort
 * arrays, byte buffers of any pixel size, and depth-to-camera-space tables. The constructor fixes
 * the source size and rotation, derives the destination size, and picks one of four private
 * strategies behind IImpl. Public methods check nulls and lengths, pin arrays, and pass raw
 * pointers to the strategy, which itself checks nothing. Strategies split work by source row with
 * Parallel.For, and each row writes its own destination cells, so rows need no locking. Table
 * rotation also transforms every stored vector, not only its position.
 */
using System;
using System.Threading.Tasks;

using zalleLixMath;

namespace velveMex
{
    /// <summary>
    /// Rotates 2D data.
    /// </summary>
    public class Rotator
    {
        /// <summary>
        /// The implementation for rotation.
        /// </summary>
        private readonly Rotator.IImpl impl;


        /// <summary>
        /// Initializes a new instance of <see cref="Rotator"/>.
        /// </summary>
        /// <param name="rotation">
        /// The rotation angle of the source data to be rotated.
        /// </param>
        /// <param name="srcWidth">
        /// The width of the source data in pixels.
        /// </param>
        /// <param name="srcHeight">
        /// The height of the source data in pixels.
        /// </param>
        public Rotator(VideoRotation rotation, int srcWidth, int srcHeight)
        {
            // Zero or negative sizes are rejected here, because every later length check and index
            // formula assumes positive dimensions.
            if ((srcWidth <= 0) || (srcHeight <= 0))
            {
                throw new ArgumentOutOfRangeException();
            }

            // Destination size comes from SwapHorizontalAndVerticalIfNeeded: a 640x480 source
            // gives 480x640 for Clockwise and CounterClockwise, and stays 640x480 for None and
            // UpsideDown.
            this.Rotation = rotation;
            this.SrcWidth = srcWidth;
            this.SrcHeight = srcHeight;
            (this.DstWidth, this.DstHeight) =
                rotation.SwapHorizontalAndVerticalIfNeeded(this.SrcWidth, this.SrcHeight);

            // The strategy is chosen once, so every Rotate call on this instance uses the same
            // mapping. Any value outside the four named members, such as (VideoRotation)45, throws
            // NotSupportedException and no instance is returned.
            switch (this.Rotation)
            {
                case VideoRotation.None:
                    this.impl = new NoneImpl();
                    break;

                case VideoRotation.Clockwise:
                    this.impl = new ClockwiseImpl();
                    break;

                case VideoRotation.CounterClockwise:
                    this.impl = new CounterClockwiseImpl();
                    break;

                case VideoRotation.UpsideDown:
                    this.impl = new UpsideDownImpl();
                    break;

                default:
                    throw new NotSupportedException();
            }
        }


        #region properties

        /// <summary>
        /// Gets the rotation angle.
        /// </summary>
        public VideoRotation Rotation
        {
            get;
        }

        /// <summary>
        /// Gets the width of the source data.
        /// </summary>
        public int SrcWidth
        {
            get;
        }

        /// <summary>
        /// Gets the height of the source data.
        /// </summary>
        public int SrcHeight
        {
            get;
        }

        /// <summary>
        /// Gets the width of the rotated data.
        /// </summary>
        public int DstWidth
        {
            get;
        }

        /// <summary>
        /// Gets the height of the rotated data.
        /// </summary>
        public int DstHeight
        {
            get;
        }

        #endregion // properties


        #region methods to rotate
        /// <summary>
        /// Null input returns null instead of throwing. A table whose size differs from SrcWidth by
        /// SrcHeight throws, because the result must have the DstWidth by DstHeight shape. With
        /// None the same table object comes back, not a copy.
        /// </summary>
        public IDepthToCameraSpaceTable Rotate(IDepthToCameraSpaceTable src)
        {
            if (src is null)
            {
                return null;
            }
            if ((src.Width != this.SrcWidth) || (src.Height != this.SrcHeight))
            {
                throw new ArgumentException();
            }
            return this.impl.Rotate(src);
        }

        /// <summary>
        /// Null input returns null. An array shorter than SrcWidth*SrcHeight throws, while a longer
        /// one is accepted and its extra tail is ignored. With None the input array itself is
        /// returned, so the caller may get back its own buffer; otherwise a fresh
        /// DstWidth*DstHeight array is filled through RotateTo.
        /// </summary>
        public ushort[] Rotate(ushort[] src)
        {
            if (src is null)
            {
                return null;
            }
            if (src.Length < (this.SrcWidth * this.SrcHeight))
            {
                throw new ArgumentException();
            }
            if (this.Rotation == VideoRotation.None)
            {
                return src;
            }

            ushort[] dst = new ushort[this.DstWidth * this.DstHeight];
            this.RotateTo(src, dst);

            return dst;
        }

        /// <summary>
        /// Unlike Rotate, null arrays throw here, and None still copies into dst. Passing the same
        /// array as src and dst with a turn would overwrite source cells before they are read.
        /// </summary>
        public unsafe void RotateTo(ushort[] src, ushort[] dst)
        {
            if (src is null)
            {
                throw new ArgumentNullException();
            }
            if (src.Length < (this.SrcWidth * this.SrcHeight))
            {
                throw new ArgumentException();
            }
            if (dst is null)
            {
                throw new ArgumentNullException();
            }
            if (dst.Length < (this.DstWidth * this.DstHeight))
            {
                throw new ArgumentException();
            }

            // Parallel.For returns only after all rows finish, so these pins cover every worker's
            // writes.
            fixed (ushort* pSrc = src)
            {
                fixed (ushort* pDst = dst)
                {
                    this.impl.Rotate2(pSrc, this.SrcWidth, this.SrcHeight, pDst);
                }
            }
        }

        /// <summary>
        /// Works on raw pixels of any size that start at an offset inside each buffer. Only the
        /// range from the offset up to the offset plus width times height times bytesPerPixel is
        /// touched. Example: a 4x2 source at 3 bytes per pixel with srcOffset 10 needs a src.Length
        /// of at least 34.
        /// </summary>
        public unsafe void RotateTo(byte[] src, int srcOffset, int bytesPerPixel, byte[] dst, int dstOffset)
        {
            if (src is null)
            {
                throw new ArgumentNullException();
            }
            if (srcOffset < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (bytesPerPixel <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            // The bounds are checked before pinning, so the pointer code can assume both ranges
            // are in the arrays. The sizes are computed in long, so large frames and many bytes
            // per pixel cannot overflow int.
            if (src.Length < ((long)srcOffset + ((long)this.SrcWidth * this.SrcHeight * bytesPerPixel)))
            {
                throw new ArgumentException();
            }
            if (dst is null)
            {
                throw new ArgumentNullException();
            }
            if (dstOffset < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (dst.Length < ((long)dstOffset + ((long)this.DstWidth * this.DstHeight * bytesPerPixel)))
            {
                throw new ArgumentException();
            }

            fixed (byte* pSrc = src)
            {
                fixed (byte* pDst = dst)
                {
                    this.Rotate(
                        pSrc + srcOffset,
                        bytesPerPixel,
                        pDst + dstOffset);
                }
            }
        }

        /// <summary>
        /// Picks a typed loop for 1, 2 and 4 bytes per pixel, so that each pixel moves as one
        /// element. Any other size, such as 3, goes to the generic loop, which copies byte by byte.
        /// The strategies assume the caller has already checked the buffer ranges.
        /// </summary>
        private unsafe void Rotate(void* src, int bytesPerPixel, void* dst)
        {
            switch (bytesPerPixel)
            {
                case 1:
                    this.impl.Rotate1(src, this.SrcWidth, this.SrcHeight, dst);
                    break;

                case 2:
                    this.impl.Rotate2(src, this.SrcWidth, this.SrcHeight, dst);
                    break;

                case 4:
                    this.impl.Rotate4(src, this.SrcWidth, this.SrcHeight, dst);
                    break;

                default:
                    this.impl.Rotate(src, this.SrcWidth, this.SrcHeight, bytesPerPixel, dst);
                    break;
            }
        }
        #endregion // methods to rotate


        #region subtypes
        /// <summary>
        /// Interface for implementation of <see cref="Rotator"/> object.
        /// </summary>
        private interface IImpl
        {
            // rotate 2D data
            IDepthToCameraSpaceTable Rotate(IDepthToCameraSpaceTable src);

            // rotate 2D data
            unsafe void Rotate(
                void* src,
                int w,
                int h,
                int bytesPerPixel,
                void* dst);

            // rotate single byte 2D data
            unsafe void Rotate1(
                void* src,
                int w,
                int h,
                void* dst);

            // rotate 2 bytes 2D data
            unsafe void Rotate2(
                void* src,
                int w,
                int h,
                void* dst);

            // rotate 4 bytes 2D data
            unsafe void Rotate4(
                void* src,
                int w,
                int h,
                void* dst);
        }

        /// <summary>
        /// <see cref="Rotator"/> impmentation for zero rotation.
        /// </summary>
        private sealed class NoneImpl : Rotator.IImpl
        {
            /// <summary>
            /// Zero rotation passes the table through unchanged, so the caller and the result share
            /// one object.
            /// </summary>
            public IDepthToCameraSpaceTable Rotate(IDepthToCameraSpaceTable src)
            {
                return src;
            }

            // rotate 2D data
            public unsafe void Rotate(
                void* src,
                int w,
                int h,
                int bytesPerPixel,
                void* dst)
            {
                // Zero rotation keeps row-major order, so one block copy suffices, and Rotate1,
                // Rotate2 and Rotate4 all route here with their pixel size. Example: 640x480 at 2
                // bytes copies 614400 bytes.
                int numberOfBytes = w * h * bytesPerPixel;
                Buffer.MemoryCopy(src, dst, numberOfBytes, numberOfBytes);
            }

            // rotate single byte 2D data
            public unsafe void Rotate1(
                void* src,
                int w,
                int h,
                void* dst)
            {
                this.Rotate(src, w, h, 1, dst);
            }

            // rotate 2 bytes 2D data
            public unsafe void Rotate2(
                void* src,
                int w,
                int h,
                void* dst)
            {
                this.Rotate(src, w, h, 2, dst);
            }

            // rotate 4 bytes 2D data
            public unsafe void Rotate4(
                void* src,
                int w,
                int h,
                void* dst)
            {
                this.Rotate(src, w, h, 4, dst);
            }
        }


        /// <summary>
        /// <see cref="Rotator"/> impmentation for clockwise rotation.
        /// </summary>
        private sealed class ClockwiseImpl : Rotator.IImpl
        {
            /// <summary>
            /// Reads the source in row-major order with a running index and writes source cell (x,
            /// y) to destination row x, column h-1-y, in a grid h wide and w tall. Each stored
            /// vector (X, Y) is replaced by (Y, -X).
            /// </summary>
            public IDepthToCameraSpaceTable Rotate(IDepthToCameraSpaceTable src)
            {
                int w = src.Width;
                int h = src.Height;
                var array = src.AsArray;
                var dstArray = new Vector2d[array.Length];

                int index = 0;
                for (int srcYi = 0; srcYi < h; ++srcYi)
                {
                    for (int srcXi = 0; srcXi < w; ++srcXi)
                    {
                        // Example: with w=3 and h=2, source (x=2, y=0) goes to 2*2 + (2-1-0) = 5,
                        // the last cell, and source (0, 1) goes to index 0.
                        var dstIndex = (srcXi * h) + (h - 1 - srcYi);
                        var srcV = array[index++];
                        dstArray[dstIndex] = new Vector2d(
                            srcV.Y, -srcV.X);
                    }
                }
                // Dimensions are passed as (h, w), the reverse of UpsideDownImpl's (w, h), because
                // a quarter turn swaps width and height.
                return new DepthToCameraSpaceTable(h, w, dstArray);
            }

            // rotate 2D data
            public unsafe void Rotate(
                void* src,
                int w,
                int h,
                int bytesPerPixel,
                void* dst)
            {
                // Each iteration handles one source row: pSrcLine walks the row byte by byte,
                // while pDst is recomputed for each pixel. Rows land in distinct destination
                // columns h-1-srcY, so parallel iterations never write the same bytes.
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        byte* pSrcLine = (byte*)src + (bytesPerPixel * w * srcY);
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            // The destination pixel index srcX*h + (h-1-srcY) is scaled to bytes.
                            // Example: with w=3, h=2 and 3 bytes per pixel, source (1, 0) starts
                            // at byte (2+1)*3 = 9.
                            byte* pDst = (byte*)dst + (((srcX * h) + (h - 1 - srcY)) * bytesPerPixel);
                            for (int i = 0; i < bytesPerPixel; ++i)
                            {
                                *(pDst++) = *(pSrcLine++);
                            }
                        }
                    });
            }

            // rotate single byte 2D data
            public unsafe void Rotate1(
                void* src,
                int w,
                int h,
                void* dst)
            {
                // Uses the same mapping as the generic loop without the byte multiplier. pDst is
                // the start of destination row srcX, and indexing with h-1-srcY puts source row 0
                // in the rightmost column.
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        byte* pSrcLine = (byte* )src + (w * srcY);
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            byte* pDst = (byte* )dst + (srcX * h);
                            pDst[h - 1 - srcY] = *(pSrcLine++);
                        }
                    });
            }

            // rotate 2 bytes 2D data
            public unsafe void Rotate2(
                void* src,
                int w,
                int h,
                void* dst)
            {
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        // Pointer arithmetic is done on short*, so w*srcY and srcX*h count 16-bit
                        // pixels, not bytes. The short and ushort casts only change signedness,
                        // not the stored bits.
                        ushort* pSrcLine = (ushort*)((short*)src + (w * srcY));
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            ushort* pDst = (ushort*)((short*)dst + (srcX * h));
                            pDst[h - 1 - srcY] = *(pSrcLine++);
                        }
                    });
            }

            // rotate 4 bytes 2D data
            public unsafe void Rotate4(
                void* src,
                int w,
                int h,
                void* dst)
            {
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        // Uses the same layout as Rotate2 with 32-bit elements: offsets count
                        // int-sized pixels, and the int and uint casts leave the copied bits
                        // unchanged.
                        uint* pSrcLine = (uint*)((int*)src + (w * srcY));
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            uint* pDst = (uint*)((int*)dst + (srcX * h));
                            pDst[h - 1 - srcY] = *(pSrcLine++);
                        }
                    });
            }
        }


        /// <summary>
        /// <see cref="Rotator"/> impmentation for counter-clockwise rotation.
        /// </summary>
        private sealed class CounterClockwiseImpl : Rotator.IImpl
        {
            /// <summary>
            /// Source cell (x, y) goes to destination row w-1-x, column y, so the last source
            /// column becomes the first destination row. Each vector (X, Y) becomes (-Y, X), the
            /// opposite turn to ClockwiseImpl.
            /// </summary>
            public IDepthToCameraSpaceTable Rotate(IDepthToCameraSpaceTable src)
            {
                int w = src.Width;
                int h = src.Height;
                var array = src.AsArray;
                var dstArray = new Vector2d[array.Length];

                int index = 0;
                for (int srcYi = 0; srcYi < h; ++srcYi)
                {
                    for (int srcXi = 0; srcXi < w; ++srcXi)
                    {
                        // Example: with w=3 and h=2, source (x=2, y=1) goes to (3-1-2)*2 + 1 = 1,
                        // and source (0, 0) goes to 2*2 + 0 = 4.
                        var dstIndex = ((w-1-srcXi) * h) + srcYi;
                        var srcV = array[index++];
                        dstArray[dstIndex] = new Vector2d(
                            -srcV.Y, srcV.X);
                    }
                }
                return new DepthToCameraSpaceTable(h, w, dstArray);
            }

            // rotate 2D data
            public unsafe void Rotate(
                void* src,
                int w,
                int h,
                int bytesPerPixel,
                void* dst)
            {
                // Each source row srcY fills destination column srcY, so parallel rows write
                // disjoint bytes. The byte offset is the pixel index times bytesPerPixel.
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        byte* pSrcLine = (byte*)src + (bytesPerPixel * w * srcY);
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            byte* pDst = (byte*)dst + ((((w - 1 - srcX) * h) + srcY) * bytesPerPixel);
                            for (int i = 0; i < bytesPerPixel; ++i)
                            {
                                *(pDst++) = *(pSrcLine++);
                            }
                        }
                    });
            }

            // rotate single byte 2D data
            public unsafe void Rotate1(
                void* src,
                int w,
                int h,
                void* dst)
            {
                // pDst is the start of destination row w-1-srcX, and srcY picks the column.
                // Example: with w=3 and h=2, source (0, 1) lands at byte 2*2 + 1 = 5.
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        byte* pSrcLine = (byte*)src + (w * srcY);
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            byte* pDst = (byte*)dst + ((w - 1 - srcX) * h);
                            pDst[srcY] = *(pSrcLine++);
                        }
                    });
            }

            // rotate 2 bytes 2D data
            public unsafe void Rotate2(
                void* src,
                int w,
                int h,
                void* dst)
            {
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        ushort* pSrcLine = (ushort*)((short*)src + (w * srcY));
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            // Offsets count 16-bit pixels because the arithmetic is done on
                            // short*.
                            ushort* pDst = (ushort*)((short*)dst + ((w - 1 - srcX) * h));
                            pDst[srcY] = *(pSrcLine++);
                        }
                    });
            }

            // rotate 4 bytes 2D data
            public unsafe void Rotate4(
                void* src,
                int w,
                int h,
                void* dst)
            {
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        // Uses the same counter-clockwise mapping with 32-bit pixels; offsets
                        // count int-sized elements.
                        uint* pSrcLine = (uint*)((int*)src + (w * srcY));
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            uint* pDst = (uint*)((int*)dst + ((w - 1 - srcX) * h));
                            pDst[srcY] = *(pSrcLine++);
                        }
                    });
            }
        }


        /// <summary>
        /// <see cref="Rotator"/> impmentation for upside-down rotation.
        /// </summary>
        private sealed class UpsideDownImpl : Rotator.IImpl
        {
            /// <summary>
            /// A half turn keeps the size, so the table is built as (w, h). Cell (x, y) goes to
            /// (w-1-x, h-1-y), which reverses the whole row-major sequence, and each vector is
            /// negated. Example: with w=3 and h=2, index 0 goes to index 5, and index 5 goes to
            /// index 0.
            /// </summary>
            public IDepthToCameraSpaceTable Rotate(IDepthToCameraSpaceTable src)
            {
                int w = src.Width;
                int h = src.Height;
                var array = src.AsArray;
                var dstArray = new Vector2d[array.Length];
                int index = 0;
                for (int srcYi = 0; srcYi < h; ++srcYi)
                {
                    for (int srcXi = 0; srcXi < w; ++srcXi)
                    {
                        var dstIndex = (w * (h - 1 - srcYi)) + (w - 1 - srcXi);
                        var srcV = array[index++];
                        dstArray[dstIndex] = new Vector2d(
                            -srcV.X, -srcV.Y);
                    }
                }
                return new DepthToCameraSpaceTable(w, h, dstArray);
            }

            // rotate 2D data
            public unsafe void Rotate(
                void* src,
                int w,
                int h,
                int bytesPerPixel,
                void* dst)
            {
                // Source row srcY fills destination row h-1-srcY, written right to left, so
                // parallel rows write disjoint ranges.
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        byte* pSrcLine = (byte*)src + (bytesPerPixel * w * srcY);
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            // Example: with w=3, h=2 and 2 bytes per pixel, source (0, 0) starts
                            // at byte (3*1 + 2)*2 = 10, the last pixel.
                            byte* pDst = (byte*)dst + (((w * (h - 1 - srcY)) + (w - 1 - srcX)) * bytesPerPixel);
                            for (int i = 0; i < bytesPerPixel; ++i)
                            {
                                *(pDst++) = *(pSrcLine++);
                            }
                        }
                    });
            }

            // rotate single byte 2D data
            public unsafe void Rotate1(
                void* src,
                int w,
                int h,
                void* dst)
            {
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        byte* pSrcLine = (byte*)src + (w * srcY);
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            // pDst is the start of destination row h-1-srcY, and indexing with
                            // w-1-srcX writes that row backwards.
                            byte* pDst = (byte*)dst + (w * (h - 1 - srcY));
                            pDst[w - 1 - srcX] = *(pSrcLine++);
                        }
                    });
            }

            // rotate 2 bytes 2D data
            public unsafe void Rotate2(
                void* src,
                int w,
                int h,
                void* dst)
            {
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        ushort* pSrcLine = (ushort*)((short*)src + (w * srcY));
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            // Offsets count 16-bit pixels because the arithmetic is done on
                            // short*. The row start is the same for every srcX in the row.
                            ushort* pDst = (ushort*)((short*)dst + (w * (h - 1 - srcY)));
                            pDst[w - 1 - srcX] = *(pSrcLine++);
                        }
                    });
            }

            // rotate 4 bytes 2D data
            public unsafe void Rotate4(
                void* src,
                int w,
                int h,
                void* dst)
            {
                _ = Parallel.For(
                    0,
                    h,
                    (srcY) =>
                    {
                        uint* pSrcLine = (uint*)((int*)src + (w * srcY));
                        for (int srcX = 0; srcX < w; ++srcX)
                        {
                            // Uses the same half-turn mapping with 32-bit pixels, with offsets
                            // counted in int-sized elements.
                            uint* pDst = (uint*)((int*)dst + (w * (h - 1 - srcY)));
                            pDst[w - 1 - srcX] = *(pSrcLine++);
                        }
                    });
            }
        }
        #endregion // subtypes
    }
}
