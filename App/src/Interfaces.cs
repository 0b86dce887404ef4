/*
 * Declares the contracts between components: byte sources and streams, a block cipher, GPU render
 * targets and buffers, video, audio and motion sources, value slots, schedulers and menu
 * providers. Several pairs mirror each other. IObservableItem and IItemSource both expose Start,
 * Duplicate, IsRunning and Finished subscription. IVideoSource and IBackgroundUpdater share the
 * Background property.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal interface ICipher
{
    int GetBlockSize();
    int GetKeySize();
    /// <summary>
    /// Reads count bytes of input from inputOffset and writes into output from outputOffset; the
    /// meaning of the int result and how random is used are left to each implementation.
    /// </summary>
    int Encrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset, System.Security.Cryptography.RandomNumberGenerator random);
}

internal interface IByteSource
{
    int GetCount();
    byte[] GetBytes();
    long GetLength();
}

internal interface IByteStream : IDisposable
{
    int GetPosition();
    void ReadByteAt(int index, out byte value);
    /// <summary>
    /// UpdateByteAt passes the byte by ref, so an implementation can read the caller's value and
    /// write a new one back into the same variable, while ReadByteAt only writes through out.
    /// </summary>
    void UpdateByteAt(int index, ref byte value);
    void Flush();
    /// <summary>
    /// Clone returns another IByteStream, which is itself IDisposable and can be disposed apart
    /// from the original.
    /// </summary>
    IByteStream Clone();
}

internal interface IBufferWriter
{
    int GetPosition();
    int GetLength();
    void Flush();
    void Write(byte[] buffer, int offset, int count);
    void SetSink(DataBlock<FloatQuad> sink);
}

public interface AnimationLayer
{
    int ValueCount();
    int SampleCount();
    void Render();
}

public interface IRenderTarget : IIndexSource
{
    int GetCount();
    void Begin();
    void SetVisible(bool visible);
    void Flush();
    SharpDX.Toolkit.Graphics.Buffer GetBuffer();
    void Release();
    SharpDX.Toolkit.Graphics.Texture2DBase GetTexture();
}

public interface IVideoSource : Codec
{
    cytaRia.Imaging.BitmapFormat GetFormat();
    bool IsReady();
    /// <summary>
    /// Same property as on IBackgroundUpdater, so one class can satisfy both with a single member.
    /// </summary>
    BytePairKey Background { get; }
    int GetWidth();
    int GetHeight();
    int GetFrameCount();
    IVideoConfig GetFrameHeader();
    IStatisticsProvider GetDetails();
    int Decode(byte[] data, int offset, int length, byte[] output);
}

public interface IMotionSource
{
    evveTix.CharacterAnimation.Character3D GetCharacter();
    IReadOnlyList<PoseStore> GetFrames();
    int BeginFrame { get; }
    int EndFrame { get; }
    double GetFrameRate();
    evveTix.MotionCapture.JitterRemovalOptions GetJitterOptions();
    void Trim(SplineBase spline, int begin, int end);
    void Splice(int position, SplineBase spline, int begin, int end);
    bool IsRangeValid(int begin, int end);
}

/// <summary>
/// The struct constraint on T matches the one SharpDX's Buffer&lt;T&gt; places on its element type.
/// </summary>
public interface IBuffered<T> : IFloatBufferProvider, AnimationLayer where T : struct
{
    SharpDX.Toolkit.Graphics.Buffer<T> GetBuffer();
    T[] GetData2(int index);
}

public interface IAudioStream : IDisposable
{
    double GetVolume();
    void SetVolume(double volume);
    void Write(byte[] buffer, int offset, int count);
    void Flush();
    int GetChannels();
    double GetRate();
    int GetBitDepth();
    double GetPan();
    double GetGain();
    int GetSampleCount();
    long GetPosition();
    double GetDuration();
    long GetLength();
    double GetTime();
}

public interface IArrayBuffer<T> : IDoubleArrayProvider, AnimationLayer
{
    T[] GetAll();
    T[] GetRange(int index);
}

internal interface IDepthMapper : IDisposable
{
    bool IsSupported(velveMex.IDepthToColorApproximation approximation);
    SharpDX.Toolkit.Graphics.Texture2DBase MapColor(velveMex.IDepthToColorApproximation approximation, SharpDX.Toolkit.Graphics.Texture2DBase depth, SharpDX.Toolkit.Graphics.Texture2DBase color);
}

internal interface ITitledSource : ISource
{
    bool TryGetTitle(out string title);
}

internal interface IPoseInterpolator
{
    /// <summary>
    /// Takes both a double position and a TimeSpan, so implementations can place the result by
    /// either.
    /// </summary>
    evveTix.CharacterAnimation.Pose3D Interpolate(IReadOnlyList<evveTix.CharacterAnimation.Pose3D> poses, double position, TimeSpan time);
}

internal interface ISlot
{
    bool IsEmpty();
    object PeekValue();
    void Clear();
}

internal interface IResettable
{
    void Reset();
}

internal interface IActorCatalog
{
    IReadOnlyList<zalleLixSkeletonModels.ActorHeightData> GetActorHeights();
    IReadOnlyList<zalleLixSkeletonModels.TakeData> GetTakes();
}

internal interface IObservableItem
{
    string GetLabel2();
    bool IsActive();
    /// <summary>
    /// Handlers are added and removed through method pairs rather than an event, so removal needs
    /// the same delegate that was added.
    /// </summary>
    void AddStateChanged(EventHandler handler);
    void RemoveStateChanged(EventHandler handler);
    void Start();
    IObservableItem Duplicate();
    bool IsRunning();
    void AddFinished(EventHandler handler);
    void RemoveFinished(EventHandler handler);
    void Stop();
}

public interface IResultInfo
{
    bool IsValid { get; }
    int GetCount();
    byte[] GetData();
    IOException GetError();
    void GetIndexRange(int begin, int end, out int first, out int last);
    /// <summary>
    /// The nullable result lets an implementation return no delay as null, distinct from
    /// TimeSpan.Zero.
    /// </summary>
    TimeSpan? GetDelay(int first, int second);
}

public interface IPacketWriter
{
    void Write(byte[] data, bool flush);
}

internal interface IValueSlot<T> : ISlot, IResettable
{
    /// <summary>
    /// Hides ISlot.PeekValue with a typed version; an implementer must supply both, one of them as
    /// an explicit interface implementation, since they differ only in return type.
    /// </summary>
    new T PeekValue();
}

internal interface IItemSource
{
    IRootContent GetItemInfo();
    string GetItemName();
    void Start();
    IItemSource Duplicate();
    bool IsRunning();
    void AddFinished(EventHandler handler);
    void RemoveFinished(EventHandler handler);
}

internal interface IBoneSource : IVideoConfig
{
    BayerPattern GetBones();
}

public interface IMenuProvider
{
    IEnumerable<System.Windows.Controls.MenuItem> GetMenuItems();
}

internal interface IScheduler
{
    void ScheduleNow(Action action);
    /// <summary>
    /// Unlike ScheduleNow, this takes no action and returns an IEventSubscriber, so the caller
    /// attaches work through the returned object.
    /// </summary>
    IEventSubscriber ScheduleAfter(TimeSpan delay);
}

internal interface IBoneAssigner
{
    void Assign(ExpansionLevels levels, int index);
}

public interface IBackgroundUpdater
{
    BytePairKey Background { get; }
    void UpdateBackground(byte[] first, byte[] second);
}

public interface IFormatConverter
{
    IBitmapConverter GetConverter(cytaRia.Imaging.BitmapFormat format);
}

internal interface IDataProbe : ISource
{
    /// <summary>
    /// The Try methods return a bool flag and hand their value out through an out parameter;
    /// TryAccept has no out value.
    /// </summary>
    bool TryFindEntry(ExportOptions options, out SemanticVersion version);
    bool TryVerify(ExportOptions options, out bool result);
    bool TryAccept(PlaybackTiming timing);
    bool TryGetState(out bool state);
    /// <summary>
    /// Takes a nullable int, so a caller can ask about "no index" as well as a specific one.
    /// </summary>
    bool HasIndex(int? index);
    bool IsOpen();
    int GetCount();
    byte[] GetPayload();
}

