/*
 * Opens every stream of a frame sequence's color track as a frame source and lets callers pull one
 * stream's current frame into a reusable byte buffer. The constructor finds the color track,
 * builds one source per stream through a model loader and gives each source a private sink.
 * ReadFrame lends the caller's buffer to that sink, asks the source for the sequence's current
 * frame, and returns the sink's buffer and bitmap info. Without a color track there are no
 * streams.
 */
using cytaRia.Imaging;
using System;

internal sealed class CameraStreamSet
{
    private readonly IFrameSequence frameSequence;
    private readonly FrameSource[] sources;
    /// <summary>
    /// Index of the color track, or negative when none was found; the same index selects both the
    /// keyframe package and the group.
    /// </summary>
    private readonly int viewIndex;
    private readonly int streamCount;
    public CameraStreamSet(IFrameSequence sequence, IFormatConverter converter)
    {
        frameSequence = sequence;
        viewIndex = TimingExtensions.FindTrackIndex(sequence.GetTrack(), ellaZa.Format.TrackKind.Color);
        if (ViewIndex() >= 0)
        {
            ISkeletonPackage package = sequence.GetTrack().GetKeyframes()[ViewIndex()];
            IGroupNode group = sequence.GetGroup().GetGroups()[ViewIndex()];
            streamCount = package.GetStreams().Count;
            ModelLoader loader = new ModelLoader(converter);
            sources = new FrameSource[StreamCount()];
            for (int i = 0; i < sources.Length; i++)
            {
                IShortReader reader = package.GetStreams()[i];
                IPayloadSource payload = group.GetChildren()[i];
                FrameSource source;
                // Each source gets a FrameBufferSink as its current frame, which ReadFrame relies
                // on when it casts that frame back.
                source = loader.Create(ViewIndex(), i, reader, payload, false) as FrameSource;
                source.SetCurrentFrame(new FrameBufferSink());
                source.SetIsStopped(false);
                sources[i] = source;
            }
        }
        else
        {
            streamCount = 0;
            sources = (new FrameSource[0]);
        }
    }
    public int ViewIndex() { return viewIndex; }
    public int StreamCount() { return streamCount; }
    /// <summary>
    /// Returns the source's output width; GetStreamEnd below returns its output height.
    /// </summary>
    public int GetStreamStart(int index) { return sources[index].GetOutputWidth(); }
    public int GetStreamEnd(int index) { return sources[index].GetOutputHeight(); }
    public BitmapFormat GetStreamFormat(int index) { return sources[index].GetPixelFormat(); }
    public BitmapInfo ReadFrame(int index, ref byte[] buffer)
    {
        FrameSource source = sources[index];
        FrameBufferSink sink = source.GetCurrentFrame() as FrameBufferSink;
        sink.SetPixelBuffer(buffer);
        source.ReportResult(frameSequence.CurrentFrame);
        // The buffer is read back because the sink may have replaced a missing or too small array,
        // so the caller keeps the larger array for the next call.
        buffer = sink.GetPixelBuffer();
        return sink.GetBitmapInfo();
    }
    private sealed class FrameBufferSink : IUndoableCommand, Command
    {
        private byte[] pixelBuffer;
        private BitmapInfo bitmapInfo;
        public byte[] GetPixelBuffer() { return pixelBuffer; }
        public void SetPixelBuffer(byte[] buffer) => pixelBuffer = buffer;
        public BitmapInfo GetBitmapInfo() { return bitmapInfo; }
        private void SetBitmapInfo(BitmapInfo info) => bitmapInfo = info;
        public void Record(IImageFrame frame)
        {
            // Reuses the buffer when it already holds ImageSizeInBytes; otherwise allocates
            // exactly that size.
            if (GetPixelBuffer() == null || GetPixelBuffer().Length < frame.GetInfo().ImageSizeInBytes)
            {
                SetPixelBuffer(new byte[frame.GetInfo().ImageSizeInBytes]);
            }
            // Frame data reaches the buffer through CopyPixels, starting at offset zero.
            frame.Subscribe(CopyPixels);
            SetBitmapInfo(frame.GetInfo());
        }
        private void CopyPixels(byte[] data) => Buffer.BlockCopy(data, 0, GetPixelBuffer(), 0, data.Length);
    }
}
