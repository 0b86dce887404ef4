using System;
using System.Collections.Generic;
using System.IO;

internal interface INamedItem
{
    string Name { get; }
    bool IsEnabled();
    bool IsReadOnly();
    string GetDescription();
    void Bind(MotionCaptureSession session);
}

internal interface IValueFormatter
{
    string Name { get; }
    string Format(object value);
    bool TryParse(string text, out object value);
    object Convert(MotionCaptureSession session);
    void Assign(MotionCaptureSession session, object value);
    bool Accepts(INamedItem item);
}

public interface IPlaybackController
{
    void LoadFrames(PoseStore[] frames, double[] times);
    void LoadSnapshot(SessionSnapshot snapshot);
    void SetScene(CharacterViewport scene);
    void SetFrame(int frame);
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

public interface IDataMapper
{
    SoundPlayer Map(IFrameSequence sequence);
}
