/*
 * Captures a viewport's state, either from a live viewport or from a recording's scene at its
 * current frame. That state is the tracking options, cameras, light, background and foreground
 * textures, the characters, and one pose record per character. Both load paths run SetAll first;
 * it copies the shared settings and allocates the character and pose arrays that the loops then
 * fill. Snapshots made by CreateCopy or Clone share every array, list, object and delegate with
 * their source.
 */
using System;
using System.Collections.Generic;
using velveMex;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using SharpDX.Toolkit.Graphics;

public sealed partial class SessionSnapshot : ICloneable
{
    /// <summary>
    /// Loads from the recording's scene at its current frame, with recordingIndex becoming the
    /// selected character.
    /// </summary>
    public SessionSnapshot(MotionCaptureSession recording, int recordingIndex)
    {
        LoadFromScene(recording, recordingIndex);
    }

    /// <summary>
    /// CreateCopy uses this constructor and then fills every field through CopyFrom.
    /// </summary>
    private SessionSnapshot()
    {
    }

    public SessionSnapshot(CharacterViewport mainWindow)
    {
        LoadFromSession(mainWindow);
    }

    private TrackingOptions mTrackingOptions;

    public TrackingOptions GetTrackingOptions()
    {
        return mTrackingOptions;
    }

    private void SetTrackingOptions(TrackingOptions value)
    {
        mTrackingOptions = value;
    }

    private List<evveTix.Optics.Camera> mCameras;

    public List<evveTix.Optics.Camera> GetCameras()
    {
        return mCameras;
    }

    private void SetCameras(List<evveTix.Optics.Camera> value)
    {
        mCameras = value;
    }

    private int mCurrentCameraIndex;

    public int GetCurrentCameraIndex()
    {
        return mCurrentCameraIndex;
    }

    private void SetCurrentCameraIndex(int value)
    {
        mCurrentCameraIndex = value;
    }

    private Light mLight;

    public Light GetLight()
    {
        return mLight;
    }

    private void SetLight(Light value)
    {
        mLight = value;
    }

    private bool mIsDepthVideo;

    public bool GetIsDepthVideo()
    {
        return mIsDepthVideo;
    }

    private void SetIsDepthVideo(bool value)
    {
        mIsDepthVideo = value;
    }

    /// <summary>
    /// Background and Foreground hold the viewport's arrays by reference, not copies of them.
    /// </summary>
    public TextureBuffer[] Background { get; set; }

    public Texture2DBase[] Foreground { get; set; }

    private Character3D[] mCharacters;

    public Character3D[] GetCharacters()
    {
        return mCharacters;
    }

    private void SetCharacter3Ds(Character3D[] value)
    {
        mCharacters = value;
    }

    public int SelectedCharacterIndex { get; private set; }

    private PoseStore[] mCharacterFrames;

    public PoseStore[] GetCharacterFrames()
    {
        return mCharacterFrames;
    }

    public void SetCharacterFrames(PoseStore[] value)
    {
        mCharacterFrames = value;
    }

    private Func<int, IDepthCorrectionShiftsTable> mDepthCorrectionShiftsProvider;

    public Func<int, IDepthCorrectionShiftsTable> GetDepthCorrectionShiftsProvider()
    {
        return mDepthCorrectionShiftsProvider;
    }

    private void SetCreateDepthCorrectionShiftsTableDelegate(Func<int, IDepthCorrectionShiftsTable> value)
    {
        mDepthCorrectionShiftsProvider = value;
    }

    private Func<int, IDepthToCameraSpaceTable> mDepthToCameraSpaceProvider;

    public Func<int, IDepthToCameraSpaceTable> GetDepthToCameraSpaceProvider()
    {
        return mDepthToCameraSpaceProvider;
    }

    private void SetCreateDepthToCameraSpaceTableDelegate(Func<int, IDepthToCameraSpaceTable> value)
    {
        mDepthToCameraSpaceProvider = value;
    }

    /// <summary>
    /// The selected-item getters index with SelectedCharacterIndex. They throw if it lies outside
    /// the loaded arrays.
    /// </summary>
    public Character3D GetSelectedCharacter()
    {
        return GetCharacters()[SelectedCharacterIndex];
    }

    public Pose3D GetSelectedPose()
    {
        return GetCharacterFrames()[SelectedCharacterIndex].KeyPose1;
    }

    public PoseStore GetSelectedCharacterFrame()
    {
        return GetCharacterFrames()[SelectedCharacterIndex];
    }

    public ActorAppearance GetSelectedAppearance()
    {
        return GetSelectedCharacterFrame().Appearance;
    }

    /// <summary>
    /// Each character is stored as the viewport returns it. Each slot gets a fresh PoseStore
    /// holding the results of Clone on the current pose and on the appearance.
    /// </summary>
    public void LoadFromSession(CharacterViewport mainWindow)
    {
        SetAll(mainWindow);
        for (int k = 0; k < GetCharacters().Length; k++)
        {
            GetCharacters()[k] = mainWindow.GetCharacter3D(k);
            GetCharacterFrames()[k] = new PoseStore();
            GetCharacterFrames()[k].KeyPose1 = GetCharacters()[k].CurrentPose.Clone();
            GetCharacterFrames()[k].Appearance = mainWindow.CharacterArrayVisualizer[k].ActorProperties.Appearance.Clone();
        }
    }

    private void SetAll(CharacterViewport mainWindow)
    {
        SetTrackingOptions(mainWindow.TrackingOptions);
        SetCameras(mainWindow.Cameras);
        SetCurrentCameraIndex(mainWindow.CurrentCameraIndex);
        SetLight(mainWindow.Light);
        SetIsDepthVideo(mainWindow.IsDepthVideo);
        Background       = mainWindow.PrimaryBackground;
        Foreground       = mainWindow.PrimaryForeground;
        // These are method-group delegates bound to the viewport instance. Calling them later
        // queries the viewport as it is at that time, not as it was at capture.
        SetCreateDepthCorrectionShiftsTableDelegate(mainWindow.GetDepthCorrectionShifts);
        SetCreateDepthToCameraSpaceTableDelegate(mainWindow.GetDepthToCameraSpaceTable);
        SelectedCharacterIndex = mainWindow.SelectedCharacterIndex;
        // Both arrays are sized by CharacterCount, and the load loops fill every slot up to that
        // length.
        SetCharacter3Ds(new Character3D[mainWindow.CharacterCount]);
        SetCharacterFrames(new PoseStore[GetCharacters().Length]);
    }

    /// <summary>
    /// recording.Scene supplies the shared settings, then recordingIndex replaces the selected
    /// index. CharacterMocaps needs at least CharacterCount entries, and each entry needs a frame
    /// at CurrentFrame.
    /// </summary>
    public void LoadFromScene(MotionCaptureSession recording, int recordingIndex)
    {
        SetAll(recording.Scene);
        SelectedCharacterIndex = recordingIndex;
        for (int k = 0; k < GetCharacters().Length; k++)
        {
            GetCharacters()[k] = recording.CharacterMocaps[k].GetCharacter();
            // The frame is taken with DeepClone. Its appearance is then replaced with one cloned
            // from the scene's visualizer.
            GetCharacterFrames()[k] = recording.CharacterMocaps[k].GetFrames()[recording.CurrentFrame].DeepClone();
            GetCharacterFrames()[k].Appearance = recording.Scene.CharacterArrayVisualizer[k].ActorProperties.Appearance.Clone();
        }
    }

    /// <summary>
    /// CopyFrom assigns the same references, so changing an element of the copy's character or pose
    /// arrays also changes the original's.
    /// </summary>
    public SessionSnapshot CreateCopy()
    {
        SessionSnapshot clone = new SessionSnapshot();
        clone.CopyFrom(this);
        return clone;
    }

    object ICloneable.Clone()
    {
        return CreateCopy();
    }

    /// <summary>
    /// Every stored field is assigned, including both provider delegates. No call depends on
    /// another, since each one only assigns.
    /// </summary>
    public void CopyFrom(SessionSnapshot other)
    {
        SetTrackingOptions(other.GetTrackingOptions());
        SetCameras(other.GetCameras());
        SetCurrentCameraIndex(other.GetCurrentCameraIndex());
        SetLight(other.GetLight());
        SetIsDepthVideo(other.GetIsDepthVideo());
        Background = other.Background;
        Foreground = other.Foreground;            
        SelectedCharacterIndex = other.SelectedCharacterIndex;
        SetCharacter3Ds(other.GetCharacters());
        SetCharacterFrames(other.GetCharacterFrames());
        SetCreateDepthCorrectionShiftsTableDelegate(other.GetDepthCorrectionShiftsProvider());
        SetCreateDepthToCameraSpaceTableDelegate(other.GetDepthToCameraSpaceProvider());
    }

    /// <summary>
    /// Replaces only the tracking options and leaves all other captured state as it was.
    /// </summary>
    public void ApplyTrackingOptions(TrackingOptions trackingOptions)
    {
        SetTrackingOptions(trackingOptions);
    }
}
