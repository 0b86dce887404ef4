/*
 * Encodes raw pixel buffers to JPEG through one reused WPF WriteableBitmap, optionally running
 * every call on a dispatcher thread rented from a static pool. Encode copies the input pixels into
 * the bitmap, recreating it when size or format changes, and saves a JPEG into the caller's
 * buffer. GetMaxSize and Decode form a lock/unlock pair. The first locks the bitmap and returns
 * its back-buffer pointer for direct writes. The second marks the whole bitmap dirty, unlocks it
 * and encodes it the same way. Both depend on a bitmap created by an earlier Encode.
 */
using zensaNix;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using cytaRia.Imaging;

internal sealed class JpegFrameEncoder : IBitmapCodec
{
    /// <summary>
    /// Null when built with pUseDispatcher false; every public call then runs on the caller's
    /// thread instead of through Invoke.
    /// </summary>
    private readonly DispatcherThread pool;
    /// <summary>
    /// The single bitmap shared by all calls; only _EnsurePalette replaces it.
    /// </summary>
    private WriteableBitmap palette;

    #region Construct

    public JpegFrameEncoder(bool pUseDispatcher = true) {
        if (pUseDispatcher)
            pool = _beltPool.Rent();
    }

    #endregion

    private static readonly ResourcePool2 _beltPool =
        new ResourcePool2(-1);

    public IntPtr GetMaxSize(BitmapInfo pWrapper) {
        if (pool != null) {
            IntPtr buffer = IntPtr.Zero;
            // The buffer is assigned inside the lambda and read after Invoke returns, so
            // the value comes back from the dispatcher thread.
            Action actGetPaletteBuffer = (() => { buffer = _LockPaletteStep(pWrapper); });
            pool.Invoke(actGetPaletteBuffer);
            return buffer;
        } else {
            return _LockPaletteStep(pWrapper);
        }
    }
    /// <summary>
    /// The lock stays held after return so the caller can write through the pointer until Decode
    /// unlocks it.
    /// </summary>
    private IntPtr _LockPaletteStep(BitmapInfo pWrapper) {
        palette.Lock();
        return palette.BackBuffer;
    }
    public int Decode(int pCompressLevel, byte[] pOutBuffer) {
        int pixelCount = 0;
        if (pool != null) {
            pixelCount = 0;
            Action actUnlockPaletteAndFetchPixelCount = (() => { pixelCount = _UnlockPaletteAndFetchPixelsCountStep(pCompressLevel, pOutBuffer); });
            pool.Invoke(actUnlockPaletteAndFetchPixelCount);
            return pixelCount;
        } else {
            return _UnlockPaletteAndFetchPixelsCountStep(pCompressLevel, pOutBuffer);
        }
    }


    private int _UnlockPaletteAndFetchPixelsCountStep(int pCompressLevel, byte[] pOutBuffer) {
        // Marks the full area dirty before unlocking so WPF picks up the pixels written through
        // the pointer.
        palette.AddDirtyRect(new System.Windows.Int32Rect(0, 0, palette.PixelWidth, palette.PixelHeight));
        palette.Unlock();
        int ret = 0;
        // The stream wraps the fixed caller array and cannot grow, so a JPEG larger than
        // pOutBuffer makes Save throw. The returned Position is the byte count written; for
        // example, a 12,345-byte JPEG returns 12345.
        using (MemoryStream s = new MemoryStream(pOutBuffer)) {
            System.Windows.Media.Imaging.JpegBitmapEncoder enc = _jpegEncoderUsingCompressLevel(pCompressLevel);
            enc.Save(s);
            s.Flush();
            long pos = s.Position;
            ret = (int)pos;
        }
        return ret;
    }

    public int Encode(byte[] pInBuffer, int pInLength, BitmapInfo pBitmapInfo, int pCompressLevel, byte[] pOutBuffer) {
        int byteCount = 0;
        if (pool != null) {
            byteCount = 0;
            Action actWritePixelsAndEncode = (() => { byteCount = _WritePixelsAndEncodeStep(pInBuffer, pInLength, pBitmapInfo, pCompressLevel, pOutBuffer); });
            pool.Invoke(actWritePixelsAndEncode);
            return byteCount;
        } else {
            return _WritePixelsAndEncodeStep(pInBuffer, pInLength, pBitmapInfo, pCompressLevel, pOutBuffer);
        }
    }

    private int _WritePixelsAndEncodeStep(byte[] pInBuffer, int pInLength, BitmapInfo pBitmapInfo, int pCompressLevel, byte[] pOutBuffer) {
        _EnsurePalette(pBitmapInfo);
        Int32Rect rect = new Int32Rect(0, 0, pBitmapInfo.Width, pBitmapInfo.Height);
        // Copies with the caller's stride from the start of pInBuffer, covering the whole
        // Width×Height rectangle.
        palette.WritePixels(rect, pInBuffer, pBitmapInfo.Stride, 0);
        int ret = 0;
        using (MemoryStream s = new MemoryStream(pOutBuffer)) {
            JpegBitmapEncoder enc = _jpegEncoderUsingCompressLevel(pCompressLevel);
            enc.Save(s);
            s.Flush();
            ret = (int)s.Position;
        }
        return ret;
    }

    private void _EnsurePalette(BitmapInfo pBitmapInfo) {
        System.Windows.Media.PixelFormat format = BitmapFormatMap.ToPixelFormat(pBitmapInfo.Format);
        // The bitmap is rebuilt when it is missing or its width, height or pixel format differ.
        // For example, 640×480 followed by 800×600 allocates a new 96-dpi bitmap, while a repeated
        // 640×480 call reuses the existing one.
        if (palette == null || palette.PixelWidth != pBitmapInfo.Width || palette.PixelHeight != pBitmapInfo.Height || palette.Format != format) {
            palette = new WriteableBitmap(pBitmapInfo.Width, pBitmapInfo.Height, 96d, 96d, format, null);
        }
    }

    /// <summary>
    /// Builds a fresh encoder holding one frame from the current bitmap. The compress level goes
    /// straight to QualityLevel, which WPF accepts only in the range 1–100.
    /// </summary>
    private JpegBitmapEncoder _jpegEncoderUsingCompressLevel(int pCompressLevel) {
        JpegBitmapEncoder enc = new JpegBitmapEncoder() { FlipHorizontal = false, FlipVertical = false };
        enc.QualityLevel = pCompressLevel;
        enc.Rotation = Rotation.Rotate0;
        enc.Frames.Add(BitmapFrame.Create(palette));
        return enc;
    }
}
