/*
 * Presents one video source as a record source: it holds size, naming and calibration data and a
 * volatile current command. ReportResult and SendFrame work the same way. Under a lock, they
 * subscribe a callback that fills the shared frame buffer, from decoded result data or from a
 * calibration key array. Then they let the current command record image info and handle the stored
 * rotation. Change handlers are added and removed lock-free, and they are raised only when the
 * current command becomes a different object.
 */
using velveMex;
using cytaRia;
using cytaRia.Imaging;
using System;
using System.Collections.Generic;
using System.Threading;

public sealed class FrameSource : IRecordSource
{
    private readonly IVideoSource _videoSource;
    private readonly IPacketWriter _packetWriter;
    private readonly IImageSource _imageSource;
    private readonly IFrameBuffer _frameBuffer;
    private readonly int _width;
    private readonly int _height;
    private readonly string _name;
    private readonly string _path;
    private readonly IEnumerable<KeyValuePair<string, string>> _metadata;
    private readonly string _description;
    private readonly IVideoConfig _config;
    /// <summary>
    /// Taken from the video source's details when the object is built.
    /// </summary>
    private readonly IStatisticsProvider _depthProfile;
    private readonly bool _isSpecialized;
    /// <summary>
    /// The rotation taken from the video header when the source was built with auto-rotation;
    /// otherwise the default value.
    /// </summary>
    private readonly VideoRotation _storedRotation;
    /// <summary>
    /// Volatile so that readers on other threads see the latest command without taking the lock.
    /// </summary>
    private volatile Command _currentFrame;
    private EventHandler _changed;
    private volatile bool _isStopped;
    private readonly object _sync = new object();

    public FrameSource(int width, int height, string name, string path, IEnumerable<KeyValuePair<string, string>> metadata, string description, IVideoSource videoSource, IPacketWriter packetWriter, IImageSource imageSource, bool autoRotate)
    {
        _width = width;
        _height = height;
        _name = name;
        _path = path;
        _metadata = metadata;
        _description = description;
        // Must be assigned before _isSpecialized, because GetCalibration reads this field. With
        // auto-rotation it holds a clone of the header; otherwise it holds the header itself.
        _config = autoRotate ? videoSource.GetFrameHeader().Clone() : videoSource.GetFrameHeader();
        _depthProfile = videoSource.GetDetails();
        _isSpecialized = GetCalibration() is IDepthCalibrationSource;
        _videoSource = videoSource;
        _packetWriter = packetWriter;
        _imageSource = autoRotate
            ? FrameRotator.CreateRotated(imageSource, videoSource.GetFrameHeader().GetRotation(), videoSource.GetFrameHeader().GetWidth(), videoSource.GetFrameHeader().GetHeight())
            : imageSource;
        _storedRotation = autoRotate ? videoSource.GetFrameHeader().GetRotation() : default(VideoRotation);
        // Comes from the image source passed in, not from the rotating wrapper built above.
        _frameBuffer = imageSource.GetFrame();
    }

    public int GetWidth()
    {
        return _width;
    }

    public int GetHeight()
    {
        return _height;
    }

    public string GetName()
    {
        return _name;
    }

    public string GetPath()
    {
        return _path;
    }

    public IEnumerable<KeyValuePair<string, string>> GetMetadata()
    {
        return _metadata;
    }

    public string GetDescription()
    {
        return _description;
    }

    public IVideoConfig GetCalibration()
    {
        return _config;
    }

    public IStatisticsProvider GetDepthProfile()
    {
        return _depthProfile;
    }

    public bool IsSpecialized()
    {
        return _isSpecialized;
    }

    public IFrameBuffer GetReader()
    {
        return _frameBuffer;
    }

    public int GetOutputWidth()
    {
        return GetCalibration().GetWidth();
    }

    public int GetOutputHeight()
    {
        return GetCalibration().GetHeight();
    }

    public BitmapFormat GetPixelFormat()
    {
        return _imageSource.GetFormat();
    }

    public VideoRotation GetRotation()
    {
        return GetCalibration().GetRotation();
    }

    public VideoRotation GetStoredRotation()
    {
        return _storedRotation;
    }

    public Command GetCurrentFrame()
    {
        return _currentFrame;
    }

    /// <summary>
    /// Compares by reference, so setting the same instance again raises no event.
    /// </summary>
    public void SetCurrentFrame(Command frame)
    {
        if (!ReferenceEquals(frame, _currentFrame))
        {
            _currentFrame = frame;
            DelegateHelper.RaiseEvent(this, _changed);
        }
    }

    Command IRecordSource.GetCommand()
    {
        return GetCurrentFrame();
    }

    void IRecordSource.SetCommand(Command command)
    {
        SetCurrentFrame(command);
    }

    /// <summary>
    /// Compare-and-swap loop: if another thread changes _changed between the read and the exchange,
    /// the new value is combined again and retried.
    /// </summary>
    public void AddChangedHandler(EventHandler handler)
    {
        EventHandler seen = _changed;
        EventHandler expected;
        do
        {
            expected = seen;
            EventHandler updated = (EventHandler)Delegate.Combine(expected, handler);
            seen = Interlocked.CompareExchange(ref _changed, updated, expected);
        }
        while (!ReferenceEquals(seen, expected));
    }

    /// <summary>
    /// Uses the same retry loop as AddChangedHandler; removing a handler that was never added
    /// leaves the list as it is.
    /// </summary>
    public void RemoveChangedHandler(EventHandler handler)
    {
        EventHandler seen = _changed;
        EventHandler expected;
        do
        {
            expected = seen;
            EventHandler updated = (EventHandler)Delegate.Remove(expected, handler);
            seen = Interlocked.CompareExchange(ref _changed, updated, expected);
        }
        while (!ReferenceEquals(seen, expected));
    }

    public bool GetIsStopped()
    {
        return _isStopped;
    }

    public void SetIsStopped(bool value)
    {
        _isStopped = value;
    }

    /// <summary>
    /// Does nothing when no command is set, or when the command is neither undoable nor a rotation
    /// handler. The command is read again inside the lock, because it may have changed after the
    /// first check.
    /// </summary>
    public void ReportResult(IResultInfo result)
    {
        if (GetCurrentFrame() == null)
        {
            return;
        }

        lock (_sync)
        {
            Command frame = GetCurrentFrame();
            IUndoableCommand undoable = frame as IUndoableCommand;
            IVideoRotationHandler rotationHandler = frame as IVideoRotationHandler;
            if (undoable == null && rotationHandler == null)
            {
                return;
            }

            result.GetIndexRange(GetWidth(), GetHeight(), out int length, out int offset);
            // _isStopped is read when the callback runs, not when it is subscribed.
            _frameBuffer.Subscribe(new Action<byte[]>(buffer =>
            {
                _videoSource.Decode(result.GetData(), offset, length, buffer);
                _packetWriter.Write(buffer, _isStopped);
            }));
            // Recording goes before rotation handling; each step is skipped when its interface is
            // missing.
            Apply(undoable);
            Apply(rotationHandler);
        }
    }

    public void SendFrame(bool primary)
    {
        if (GetCurrentFrame() == null)
        {
            return;
        }

        lock (_sync)
        {
            Command frame = GetCurrentFrame();
            IUndoableCommand undoable = frame as IUndoableCommand;
            IVideoRotationHandler rotationHandler = frame as IVideoRotationHandler;
            if (undoable == null && rotationHandler == null)
            {
                return;
            }

            // When the chosen array is null, no fill is subscribed, but the commands are still
            // applied to the frame buffer as it is.
            byte[] source = primary ? GetCalibration().Background.primaryKey : GetCalibration().Background.secondaryKey;
            if (source != null)
            {
                // Copies source.Length bytes, so the target buffer must be at least that long.
                _frameBuffer.Subscribe(new Action<byte[]>(target => Buffer.BlockCopy(source, 0, target, 0, source.Length)));
            }
            Apply(undoable);
            Apply(rotationHandler);
        }
    }

    private void Apply(IUndoableCommand command)
    {
        if (command == null)
        {
            return;
        }

        // The frame buffer is bound to the image source first, so the info recorded describes that
        // buffer.
        _imageSource.SetBuffer(_frameBuffer);
        command.Record(_imageSource.GetInfo());
    }

    private void Apply(IVideoRotationHandler handler)
    {
        if (handler == null)
        {
            return;
        }

        // Passes the rotation stored at construction, not the one in the current calibration.
        handler.HandleVideoRotation(new SourceWrapper(GetCalibration(), _frameBuffer), GetStoredRotation());
    }

    public override string ToString()
    {
        return string.Format(ResourceStrings4.GetString(-194704061), GetWidth(), GetHeight(), GetDescription());
    }
}
