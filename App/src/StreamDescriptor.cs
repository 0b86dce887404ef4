using System;
using System.Collections.Generic;
using cytaRia;

/// <summary>
/// Record source for a recorded gyro stream: each frame's orientation is read through a
/// MocapFrameReader and handed to the current quaternion handler. Width and height are the
/// stream's package and stream numbers, as for the other record sources.
/// </summary>
internal sealed class StreamDescriptor : IRecordSource
{
    private readonly int width;
    private readonly int height;
    private readonly string name;
    private readonly string path;
    private readonly IEnumerable<KeyValuePair<string, string>> metadata;
    private readonly string description;
    private readonly MocapFrameReader frameReader;
    private IQuaternionHandler handler;
    private event EventHandler changed;

    public StreamDescriptor(int width, int height, string name, string path, IEnumerable<KeyValuePair<string, string>> metadata, string description, BufferReader reader)
    {
        this.width = width;
        this.height = height;
        this.name = name;
        this.path = path;
        this.metadata = metadata;
        this.description = description;
        frameReader = new MocapFrameReader(reader);
    }

    public int GetWidth() => width;

    public int GetHeight() => height;

    public string GetName() => name;

    public string GetPath() => path;

    public IEnumerable<KeyValuePair<string, string>> GetMetadata() => metadata;

    public string GetDescription() => description;

    public Command GetCommand() => handler;

    /// <summary>
    /// Setting the same handler again raises no change event.
    /// </summary>
    public void SetCommand(Command command)
    {
        if (handler == command)
            return;
        handler = (IQuaternionHandler)command;
        DelegateHelper.RaiseEvent(this, changed);
    }

    public void AddChangedHandler(EventHandler value) => changed += value;

    public void RemoveChangedHandler(EventHandler value) => changed -= value;

    /// <summary>
    /// Does nothing when there is no handler, so no data is read.
    /// </summary>
    public void ReportResult(IResultInfo result)
    {
        if (handler == null)
            return;
        result.GetIndexRange(width, height, out int length, out int offset);
        frameReader.Load(result.GetData(), offset, length);
        handler.HandleQuaternion(frameReader.GetRotation());
    }
}
