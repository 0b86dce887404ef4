using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace zensaNix {
    /// <summary>
    /// A bitmap buffer suitable for <see cref="InteropBitmap"/>.
    /// </summary>
    public sealed class BitmapBuffer : IDisposable {
        /// <summary>
        /// Passing INVALID_HANDLE_VALUE as the file handle makes CreateFileMapping back the section
        /// with the paging file instead of a disk file.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;
        private const uint PAGE_READWRITE = 0x04;
        private const uint FILE_MAP_ALL_ACCESS = 0xF001F;

        /// <summary>
        /// Width of the bitmap in pixels.
        /// </summary>
        public readonly int Width;

        /// <summary>
        /// Height of the bitmap in pixels.
        /// </summary>
        public readonly int Height;

        /// <summary>
        /// <see cref="System.Windows.Media.PixelFormat"/> the bitmap use.
        /// </summary>
        public readonly PixelFormat PixelFormat;

        /// <summary>
        /// Size of a horizontal line of pixels in bytes, as requred by <see cref="Imaging.CreateBitmapSourceFromMemorySection"/>.
        /// </summary>
        public readonly int Stride;

        /// <summary>
        /// Size of the bitmap buffer in bytes, as requred by <see cref="Imaging.CreateBitmapSourceFromMemorySection"/>.
        /// </summary>
        public readonly int SizeInBytes;

        private IntPtr section;
        private IntPtr buffer;

        private InteropBitmap bitmap;

        /// <summary>
        /// Implicit operator, which allows direct access to the bitmap buffer as <see cref="IntPtr"/>.
        /// </summary>
        /// <param name="bb"><see cref="BitmapBuffer"/> to pass to the code expecting IntPtr.</param>
        /// <returns>Pointer to the bitmap buffer.</returns>
        public static implicit operator IntPtr(BitmapBuffer bb) {
            // A null instance converts to IntPtr.Zero rather than throwing.
            if (bb == null) {
                return IntPtr.Zero;
            }

            return bb.buffer;
        }

        /// <summary>
        /// Implicit operator, which allows direct access to the bitmap as <see cref="BitmapSource"/>.
        /// </summary>
        /// <param name="bb"><see cref="BitmapBuffer"/> to get bitmap from.</param>
        /// <returns>BitmapSource associated with this <see cref="BitmapBuffer"/>.</returns>
        public static implicit operator BitmapSource(BitmapBuffer bb) {
            if (bb == null) {
                return null;
            }

            return bb.bitmap;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="width"><see cref="Width"/> in pixels.</param>
        /// <param name="height"><see cref="Height"/> in pixels.</param>
        /// <param name="pixelFormat"><see cref="System.Windows.Media.PixelFormat"/> of the bitmap.</param>
        public BitmapBuffer(int width, int height, PixelFormat pixelFormat) {
            this.Width = width;
            this.Height = height;
            this.PixelFormat = pixelFormat;

            // Each row is rounded up to whole bytes, with no further alignment. For example, 101
            // px at 1 bpp gives (101 + 7) / 8 = 13 bytes, and 100 px at 32 bpp gives 400 bytes.
            this.Stride = (width * pixelFormat.BitsPerPixel + 7) / 8;
            this.SizeInBytes = this.Stride * this.Height;

            // Allocate shared memory
            this.section = CreateFileMapping(new IntPtr(INVALID_HANDLE_VALUE), IntPtr.Zero, PAGE_READWRITE, 0, (uint)this.SizeInBytes, null);
            // A zero handle means the section could not be created. This is reported as
            // OutOfMemoryException.
            if (this.section == IntPtr.Zero) {
                throw new OutOfMemoryException();
            }

            // Map the shared memory into the process address space
            this.buffer = MapViewOfFile(this.section, FILE_MAP_ALL_ACCESS, 0, 0, (uint)this.SizeInBytes);
            // The section is closed here because Dispose is never reached when the constructor
            // throws. Zeroing it keeps the finalizer, which still runs, from closing the handle
            // twice.
            if (this.buffer == IntPtr.Zero) {
                CloseHandle(this.section);
                this.section = IntPtr.Zero;
                throw new OutOfMemoryException();
            }

            // The bitmap reads pixels straight from the section at offset 0. Writes through the
            // buffer pointer become visible after Invalidate.
            this.bitmap = Imaging.CreateBitmapSourceFromMemorySection(this.section, width, height, pixelFormat, this.Stride, 0)
        as InteropBitmap;
        }

        /// <summary>
        /// Dispose (see the <see cref="IDisposable"/> pattern).
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~BitmapBuffer() {
            Dispose(false);
        }

        private void Dispose(bool disposing) {
            // Finalization is suppressed only when disposing while the view is still mapped.
            if (disposing && this.buffer != IntPtr.Zero) {
                // no need to call finalizer if the object was disposed properly
                GC.SuppressFinalize(this);
            }

            // The view is unmapped before the section handle is closed. Each field is zeroed, so
            // repeated calls do nothing.
            if (this.buffer != IntPtr.Zero) {
                UnmapViewOfFile(this.buffer);
                this.buffer = IntPtr.Zero;
            }

            if (this.section != IntPtr.Zero) {
                CloseHandle(this.section);
                this.section = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Invalidate the bitmap attached to this <see cref="BitmapBuffer"/>.
        /// </summary>
        public void Invalidate() {
            Invalidate(System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Invalidate the bitmap attached to this <see cref="BitmapBuffer"/> with the specified <see cref="System.Windows.Threading.DispatcherPriority"/>.
        /// </summary>
        public void Invalidate(System.Windows.Threading.DispatcherPriority priority) {
            // Does nothing after disposal. BeginInvoke queues the refresh on the bitmap's own
            // thread, so this may be called from any thread.
            if (this.bitmap != null && this.buffer != IntPtr.Zero) {
                this.bitmap.Dispatcher.BeginInvoke(new Action(this.bitmap.Invalidate), priority);
            }
        }

        /// <summary>
        /// Win32.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFileMapping(
            IntPtr hFile,                           // handle to file
            IntPtr lpFileMappingAttributes,         // optional security attributes
            uint flProtect,                         // protection for mapping object
            uint dwMaximumSizeHigh,                 // high-order 32 bits of object size
            uint dwMaximumSizeLow,                  // low-order 32 bits of object size
            string lpName                           // name of file-mapping object
        );

        /// <summary>
        /// Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(
            IntPtr hFileMappingObject,              // handle to file-mapping object
            uint dwDesiredAccess,                   // access mode
            uint dwFileOffsetHigh,                  // high-order 32 bits of file offset
            uint dwFileOffsetLow,                   // low-order 32 bits of file offset
            uint dwNumberOfBytesToMap               // number of bytes to map
        );

        /// <summary>
        /// Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool UnmapViewOfFile(
            IntPtr hMap                             // handle to file-mapping object
        );

        /// <summary>
        /// Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(
            IntPtr hHandle                          // handle to object
        );
    }
}
