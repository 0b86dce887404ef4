/*
 * Decodes archived binary skeleton data into K2 skeleton frames and hands each one to an attached
 * frame handler. The constructor takes the decoding model and the maximum data size from the
 * archive entry's buffer, and allocates a single byte buffer that later reads reuse. On
 * ReportResult, the source asks the result for an index range for its stored width and height,
 * copies that range from the entry into the buffer, decodes it and passes the frame on. Setting a
 * different handler raises the changed event, and the IRecordSource command accessors read and
 * write that same handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using cytaRia;
using zalleLixSkeletonModels;
using zalleLixSkeletonModels.Kinect2;
using static ResourceStrings4;

internal sealed class KinectSkeletonSource : IRecordSource
{
    private readonly ArchiveEntry entry;
    private readonly SkeletonBinaryReader skeletonReader;
    /// <summary>
    /// Allocated once from GetMaxDataSize and overwritten by every ReportResult call; decoding
    /// reads only the prefix that the latest read filled.
    /// </summary>
    private readonly byte[] frameBuffer;
    private readonly int width;
    private readonly int height;
    private readonly string id;
    private readonly string path;
    private readonly IEnumerable<KeyValuePair<string, string>> metadata;
    private readonly string description;
    private ISkeletonFrameHandler frameHandler;
    private EventHandler changed;

    public KinectSkeletonSource(int resolutionX, int resolutionY, string id, string modelName,
        IEnumerable<KeyValuePair<string, string>> metaData, string filenameInfo, ArchiveEntry physicalDepthSensor)
    {
        width = resolutionX;
        height = resolutionY;
        this.id = id;
        path = modelName;
        metadata = metaData;
        description = filenameInfo;
        entry = physicalDepthSensor;
        skeletonReader = new SkeletonBinaryReader(physicalDepthSensor.GetBuffer().GetSkeletonModel());
        frameBuffer = new byte[physicalDepthSensor.GetBuffer().GetMaxDataSize()];
    }

    public int GetWidth()
    {
        return width;
    }

    public int GetHeight()
    {
        return height;
    }

    public string GetName()
    {
        return id;
    }

    public string GetPath()
    {
        return path;
    }

    public IEnumerable<KeyValuePair<string, string>> GetMetadata()
    {
        return metadata;
    }

    public string GetDescription()
    {
        return description;
    }

    public ISkeletonFrameHandler GetFrame()
    {
        return frameHandler;
    }

    public void SetFrame(ISkeletonFrameHandler value)
    {
        // Setting the handler that is already attached raises no event; null is accepted and
        // detaches the handler.
        if (frameHandler == value)
            return;
        frameHandler = value;
        DelegateHelper.RaiseEvent(this, changed);
    }

    Command IRecordSource.GetCommand()
    {
        return GetFrame();
    }

    void IRecordSource.SetCommand(Command value)
    {
        // A command that is not an ISkeletonFrameHandler makes this cast throw
        // InvalidCastException, while null passes through and clears the handler.
        SetFrame((ISkeletonFrameHandler) value);
    }

    public void AddChangedHandler(EventHandler value)
    {
        EventHandler eventHandler1 = changed;
        EventHandler eventHandler2;
        // Lock-free add: the combined delegate is stored only if changed still holds the snapshot,
        // and otherwise the loop retries with the newer value, so a concurrent add or remove is
        // not lost.
        do
        {
            eventHandler2 = eventHandler1;
            eventHandler1 = Interlocked.CompareExchange(ref changed, eventHandler2 + value, eventHandler2);
        } while (!ReferenceEquals(eventHandler1, eventHandler2));
    }

    public void RemoveChangedHandler(EventHandler value)
    {
        EventHandler eventHandler1 = changed;
        EventHandler eventHandler2;
        // Same retry pattern as the add; removing a handler that is not subscribed leaves the
        // delegate as it was.
        do
        {
            eventHandler2 = eventHandler1;
            eventHandler1 = Interlocked.CompareExchange(ref changed, eventHandler2 - value, eventHandler2);
        } while (!ReferenceEquals(eventHandler1, eventHandler2));
    }

    public ISkeletonModelSource GetBinaryInfo()
    {
        return entry.GetBuffer();
    }

    public void ReportResult(IResultInfo timestamp)
    {
        // With no handler attached, nothing is read or decoded.
        if (frameHandler == null)
            return;
        timestamp.GetIndexRange(GetWidth(), GetHeight(),
            out int first, out int last);
        // The returned count limits the decode to that many bytes, starting at offset 0 of
        // frameBuffer.
        int num = entry.ReadInto(timestamp.GetData(), last, first, frameBuffer);
        K2SkeletonFrame k2SkeletonFrame = skeletonReader.ReadK2SkeletonFrame(frameBuffer, 0, num);
        GetFrame().HandleSkeletonFrame(k2SkeletonFrame);
    }

    public override string ToString()
    {
        // The resource string receives width, height and description as format arguments 0, 1 and
        // 2.
        return string.Format(GetString(-194704061), width, height, GetDescription());
    }
}
