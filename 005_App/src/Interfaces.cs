using System;
using System.Collections.Generic;
using System.IO;

internal interface ICipher
{
    int GetBlockSize();
    int GetKeySize();
    /// <summary>
    /// The caller supplies the random generator, so one instance can serve many calls.
    /// </summary>
    int Encrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset, System.Security.Cryptography.RandomNumberGenerator random);
}

internal interface IByteSource
{
    int GetCount();
    byte[] GetBytes();
    long GetLength();
}

/// <summary>
/// Clone returns another IByteStream, which is itself disposable, so every clone needs its own
/// Dispose.
/// </summary>
internal interface IByteStream : IDisposable
{
    int GetPosition();
    void ReadByteAt(int index, out byte value);
    /// <summary>
    /// value is passed by ref, so the implementation can replace it and the caller sees the new
    /// byte after the call.
    /// </summary>
    void UpdateByteAt(int index, ref byte value);
    void Flush();
    IByteStream Clone();
}

internal interface INamedItem
{
    string Name { get; }
    bool IsEnabled();
    bool IsReadOnly();
    string GetDescription();
    void Bind(MotionCaptureSession session);
}

internal interface IBufferWriter
{
    int GetPosition();
    int GetLength();
    void Flush();
    void Write(byte[] buffer, int offset, int count);
    void SetSink(DataBlock<FloatQuad> sink);
}

public interface IDataMapper
{
    SoundPlayer Map(IFrameSequence sequence);
}

internal interface IValueFormatter
{
    string Name { get; }
    string Format(object value);
    bool TryParse(string text, out object value);
    object Convert(MotionCaptureSession session);
    void ApplyValue(MotionCaptureSession session, object value);
    bool Accepts(INamedItem item);
}

public interface AnimationLayer
{
    int ValueCount();
    int SampleCount();
    void Render();
}

public interface IPlaybackController
{
    void LoadFrames(PoseStore[] frames, double[] times);
    void LoadSnapshot(SessionSnapshot snapshot);
    void SetScene(CharacterViewport scene);
    void SetFrame(int frame);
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
    BytePairKey Background { get; }
    int GetWidth();
    int GetHeight();
    int GetFrameCount();
    IVideoConfig GetFrameHeader();
    IStatisticsProvider GetDetails();
}

internal interface ISceneView
{
    CharacterViewport Scene { get; }
    void End();
    void Close();
    void Resize(int width, int height);
    bool IsActive();
    void SetVisible(bool visible);
    void Attach(CursorKind cursor);
    bool HitTest(SharpDX.Vector2 point);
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

public interface IMarkerSet
{
    ModifierBase GetFirst();
    GenerationCounter GetSecond();
    void Reset();
    void Assign(ModifierBase modifier, GenerationCounter counter);
    bool IsReady();
    void Clear();
    void Refresh();
}

/// <summary>
/// The struct constraint on T matches SharpDX's Buffer&lt;T&gt;, which only accepts value types.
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
    /// <summary>
    /// IsSupported takes the same approximation that MapColor takes, so support can be checked per
    /// approximation before mapping.
    /// </summary>
    bool IsSupported(velveMex.IDepthToColorApproximation approximation);
    SharpDX.Toolkit.Graphics.Texture2DBase MapColor(velveMex.IDepthToColorApproximation approximation, SharpDX.Toolkit.Graphics.Texture2DBase depth, SharpDX.Toolkit.Graphics.Texture2DBase color);
}

internal interface ITitledSource : ISource
{
    bool TryGetTitle(out string title);
}

internal interface IPoseInterpolator
{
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
    /// The same pairing holds for both events. A handler that is added but never removed keeps its
    /// target reachable for as long as the item is.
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
    /// <summary>
    /// Errors come back as an IOException value that the caller has to inspect.
    /// </summary>
    IOException GetError();
    void GetIndexRange(int begin, int end, out int first, out int last);
    /// <summary>
    /// Nullable, so "no delay" can be told apart from TimeSpan.Zero.
    /// </summary>
    TimeSpan? GetDelay(int first, int second);
}

public interface IPacketWriter
{
    void Write(byte[] data, bool flush);
}

/// <summary>
/// new hides ISlot.PeekValue, so implementers must also supply the object-returning version. A
/// value-type T is boxed when read through ISlot.
/// </summary>
internal interface IValueSlot<T> : ISlot, IResettable
{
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

/// <summary>
/// Primary and secondary video each have their own size, textures, background textures and headers.
/// Code handling one stream must not read the other's dimensions.
/// </summary>
public interface IVideoSession : IPlaybackTimeline, System.ComponentModel.INotifyPropertyChanged, IDisposable
{
    string Path { get; }
    evveTix.Video.VideoLayout VideoLayout { get; }
    int PrimaryVideoWidth { get; }
    int PrimaryVideoHeight { get; }
    SharpDX.Toolkit.Graphics.Texture2DBase[] PrimaryVideoTextures { get; }
    TextureBuffer[] PrimaryBackgroundTextures { get; }
    TextureBuffer[] PrimaryCalibrationBackgroundTextures { get; }
    IVideoConfig[] PrimaryVideoHeaders { get; }
    int SecondaryVideoWidth { get; }
    int SecondaryVideoHeight { get; }
    SharpDX.Toolkit.Graphics.Texture2DBase[] SecondaryVideoTextures { get; }
    TextureBuffer[] SecondaryBackgroundTextures { get; }
    TextureBuffer[] SecondaryCalibrationBackgroundTextures { get; }
    IVideoConfig[] SecondaryVideoHeaders { get; }
    velveMex.IDepthToColorApproximation[] DepthToColorApproximations { get; }
    bool HasDepthToColorMapping { get; }
    velveMex.IDepthToCameraSpaceTable[] DepthToCameraSpaceTables { get; }
    IDepthSensorInfo[] DepthCameraCalibrations { get; }
    IFrameBuffer GetVideoFrame(int index);
    string[] CameraModelNames { get; }
    SharpDX.Quaternion[] GyroOrientations { get; }
    zalleLixSkeletonModels.Kinect2.K2SkeletonFrame[] Skeletons { get; }
    bool IsSoundAvailable { get; }
    double SoundVolume { get; set; }
    bool MuteSound { get; set; }
    ActorHeightSelector ActorAndTakeData { get; }
    void SelectVideo(int index);
    void Reset();
}

public interface IFormatConverter
{
    IBitmapConverter GetConverter(cytaRia.Imaging.BitmapFormat format);
}

public interface ISceneController
{
    CharacterViewport Scene { get; }
    void Begin();
    void End();
    AnimationMode GetSelection();
    void SetSelection(AnimationMode mode);
    void AddSelectionChanged(EventHandler handler);
    void RemoveSelectionChanged(EventHandler handler);
    Action<int, int> GetResizeCallback();
    void SetResizeCallback(Action<int, int> callback);
    void Refresh();
    void SetTransform(SharpDX.Matrix transform);
    object GetUserData();
    void SetUserData(object data);
    object GetTag();
}

internal interface IDataProbe : ISource
{
    /// <summary>
    /// These methods follow the Try pattern: read the out value only when the call returns true.
    /// </summary>
    bool TryFindEntry(ExportOptions options, out SemanticVersion version);
    bool TryVerify(ExportOptions options, out bool result);
    bool TryAccept(PlaybackTiming timing);
    bool TryGetState(out bool state);
    bool HasIndex(int? index);
    bool IsOpen();
    int GetCount();
    byte[] GetPayload();
}

