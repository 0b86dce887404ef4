/*
 * Adapts a raw YUV video source into BGR frames. The constructor reads the frame size from the
 * config and chooses a YUYV (4:2:2) or I420 converter. SetBuffer converts an incoming raw frame
 * into the single owned BitmapProvider that GetInfo exposes.
 */
using cytaRia.Imaging;
using System;

internal sealed class YuvToBgrConverter : IImageSource
{
    public YuvToBgrConverter(IVideoConfig config, PixelFormat3 format)
    {
        m_width = config.GetWidth();
        m_height = config.GetHeight();
        m_frameCount = config.GetFrameCount();
        // A single output bitmap is allocated once and overwritten by every SetBuffer call.
        m_frame = new BitmapProvider(m_width, m_height, (BitmapFormat)34);

        // Any other pixel format throws here, so _converter is never null after construction.
        if (format == PixelFormat3.Yuv422)
            _converter = YuyvToBgr;
        else if (format == PixelFormat3.I420)
            _converter = I420ToBgr;
        else
            throw new NotSupportedException(string.Format(ResourceStrings4.GetString(-194704339), format));
    }

    public IFrameBuffer GetFrame()
    {
        // Returns a new object on every call.
        return new LockedByteSource(m_frameCount);
    }

    public BitmapFormat GetFormat()
    {
        return m_frame.GetInfo().Format;
    }

    public IImageFrame GetInfo()
    {
        return m_frame;
    }

    public void SetBuffer(IFrameBuffer frame)
    {
        // The input and output buffers are taken here. The nested finally blocks reset both even
        // if conversion throws, resetting the output first and then the input.
        byte[] raw = frame.GetData();
        try
        {
            byte[] converted = m_frame.GetData();
            try
            {
                _converter(raw, converted);
            }
            finally
            {
                m_frame.Reset();
            }
        }
        finally
        {
            frame.Reset();
        }
    }

    private void YuyvToBgr(byte[] src, byte[] dst)
    {
        // Passes the output format's bytes per pixel so the converter can step through the
        // destination buffer.
        ImageConverters.YuyvToBgr(src, m_width, m_height, dst, GetFormat().BytesPerPixel());
    }

    private void I420ToBgr(byte[] src, byte[] dst)
    {
        ImageConverters.I420ToBgr(src, m_width, m_height, dst, GetFormat().BytesPerPixel());
    }

    private readonly int m_width;
    private readonly int m_height;
    private readonly int m_frameCount;
    private readonly BitmapProvider m_frame;
    private readonly Action<byte[], byte[]> _converter;
}
