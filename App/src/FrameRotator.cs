/*
 * Wraps an image source so that its frame data is rotated by a velveMex Rotator into a bitmap pool
 * sized to the rotated dimensions. CreateRotated returns the source itself when the source is null
 * or the rotation is None, so callers need not check for either case. GetFrame goes straight to
 * the source, while GetInfo and GetFormat describe the pool. SetBuffer passes the buffer to the
 * source and subscribes a callback that rotates each data block into the pool's bytes.
 */
using velveMex;
using cytaRia.Imaging;
using System;

internal sealed class FrameRotator : IImageSource
{
    private readonly IImageSource source;
    private readonly Rotator videoRotator;
    private readonly BitmapProvider framePool;

    private FrameRotator(IImageSource source, Rotator videoRotator)
    {
        this.source = source;
        this.videoRotator = videoRotator;
        // The pool uses the rotator's destination size, not the source size, and keeps the
        // source's pixel format.
        this.framePool = new BitmapProvider(videoRotator.DstWidth, videoRotator.DstHeight, source.GetFormat());
    }

    public static IImageSource CreateRotated(IImageSource source, velveMex.VideoRotation videoRotation, int srcwidth, int srcheight)
    {
        if (source == null || videoRotation == VideoRotation.None) return source;
        var rotator = new velveMex.Rotator(videoRotation, srcwidth, srcheight);
        return new FrameRotator(source, rotator);
    }

    //---IImageSource---
    public BitmapFormat GetFormat()
    { return framePool.GetInfo().Format; }
    public IImageFrame GetInfo() { return framePool; }
    public IFrameBuffer GetFrame()
    {
        return source.GetFrame();
    }
    public void SetBuffer(IFrameBuffer buffer)
    {
        source.SetBuffer(buffer);
        // The output array is fetched once, before subscribing, so every callback writes into that
        // same array.
        var outputBytes = framePool.GetData();
        try
        {
            source.GetInfo().Subscribe(data =>
            {
                // Both offsets are 0 and the pixel stride comes from the pool's format, which
                // equals the source format.
                videoRotator.RotateTo(data, 0, GetFormat().BytesPerPixel(), outputBytes, 0);
            });
        }
        finally
        {
            framePool.Reset();
        }
    }
}
