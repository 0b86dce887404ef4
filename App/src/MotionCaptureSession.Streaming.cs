#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using SharpDX;
using velveMex;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using evveTix.Optics;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker {

    private static int FindNearestIndex(IReadOnlyList<TimeSpan> times, int startIndex, TimeSpan time) {
        int index = startIndex;
        while (index < times.Count && times[index] < time) {
            index++;
        }
        if (index < times.Count && index > 0 && time - times[index - 1] <= times[index] - time) {
            index--;
        }
        return index;
    }

    private List<TimeSpan[]> ReadFrameTimestamps(string path, out double frameRate) {
        List<TimeSpan[]> timestamps = new List<TimeSpan[]>();
        using (FileStream stream = File.OpenRead(path))
        using (AnimationFileReader reader = new AnimationFileReader(stream, false)) {
            frameRate = reader.GetTrack().GetOffset();
            int sourceId;
            int sourceCount;
            using (SoundPlayer player = clipLoader.Map(reader)) {
                IEnumerable<FrameSource> sources = player.GetSinks().OfType<FrameSource>();
                if (sources == null) {
                    throw new ApplicationException(ResourceStrings4.GetString(-194617573));
                }
                if (sources.Any(DelegateCache.Instance.IsItemReady)) {
                    sources = sources.Where(source => source.IsSpecialized());
                }
                sourceId = sources.First().GetWidth();
                sourceCount = sources.Count();
            }
            do {
                TimeSpan[] frameTimes = new TimeSpan[sourceCount];
                for (int i = 0; i < sourceCount; i++) {
                    TimeSpan? timestamp = reader.CurrentFrame.GetDelay(sourceId, i);
                    if (!timestamp.HasValue) {
                        throw new FormatException(ResourceStrings4.GetString(-194617563));
                    }
                    frameTimes[i] = timestamp.Value;
                }
                timestamps.Add(frameTimes);
            } while (reader.MoveNext());
        }
        return timestamps;
    }

    public bool IsStreamingAnimation {
        get {
            return isTimelinePlaying;
        }
        private set {
            if (value != isTimelinePlaying) {
                isTimelinePlaying = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194617534));
            }
        }
    }

    public int AnimationStreamingUdpPort {
        get {
            return inferenceBatchSize;
        }
        set {
            if (value != inferenceBatchSize) {
                inferenceBatchSize = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194617491));
            }
        }
    }

    public void SetStreamingEnabled(bool enabled) {
        object[] args = new object[] { this, enabled };
        global::ResourceLoader.GetInvoker().Execute(global::ResourceLoader.GetResourceStream(), "]skGZYd(K[", args);
    }

    public void RefreshStreaming() {
        object[] args = new object[] { this };
        global::ResourceLoader.GetInvoker().Execute(global::ResourceLoader.GetResourceStream(), "c*t-jYd(K*", args);
    }

    private void StopStreaming() {
        object[] args = new object[] { this };
        global::ResourceLoader.GetInvoker().Execute(global::ResourceLoader.GetResourceStream(), "O1)L+Yd(LJ", args);
    }

    private void UpdateStreamingState(bool value) {
        object[] args = new object[] { this, value };
        global::ResourceLoader.GetInvoker().Execute(global::ResourceLoader.GetResourceStream(), "%C`dTYd(KC", args);
    }

    private PoseSnapshot2 CreatePoseSnapshot(SessionInfo session) {
        object[] args = new object[] { this, session };
        return (PoseSnapshot2)global::ResourceLoader.GetInvoker().Evaluate(global::ResourceLoader.GetResourceStream(), "Q+\"-1Yd(JH", args);
    }

    private void FillPoseSample(PoseSnapshot2.PoseSample sample, int cameraIndex, TimeSpan[] timestamps, SessionInfo session, Vector3[] points) {
        if (timestamps != null && timestamps.Length > cameraIndex) {
            sample.SetTimestamp(timestamps[cameraIndex]);
        }
        Camera camera = Project.GetCameras()[cameraIndex];
        Matrix worldToCamera = camera.Transform;
        worldToCamera.Invert();
        IDepthCorrectionShiftsTable shifts = Scene.GetDepthCorrectionShifts(cameraIndex);
        IDepthToColorApproximation approximation = session.IsActive() && session.GetBlocks() != null ? Scene.GetDepthToColorApproximation(cameraIndex) : null;
        ISubpixelDepthToColorMapper mapper = approximation != null
            ? ColorMapperFactory.CreateSubpixelDepthToColorMapper(ToSensorCameraInfo(session.GetSegments()[cameraIndex]), ToSensorCameraInfo(session.GetBlocks()[cameraIndex]), approximation)
            : null;
        for (int i = 0; i < points.Length; i++) {
            Vector3 point = points[i];
            Vector3 projected = camera.Project(point);
            if (shifts != null) {
                int x = (int)Math.Round(projected.X);
                int y = (int)Math.Round(projected.Y);
                zalleLixMath.Vector2d? shift = null;
                if (x >= 0 && y >= 0 && x < shifts.Width && y < shifts.Height) {
                    shift = shifts.Get(x, y);
                }
                if (shift.HasValue) {
                    projected.X += ToFloat(shift.Value.X);
                    projected.Y += ToFloat(shift.Value.Y);
                }
            }
            double colorX = double.NaN;
            double colorY = double.NaN;
            if (approximation != null) {
                float depth = Math.Abs(Vector3.Transform(point, worldToCamera).Z) * 1000f;
                mapper.Map(projected.X, projected.Y, depth, out colorX, out colorY);
            }
            sample.GetValues()[i] = new Vector2(ToFloat(colorX), ToFloat(colorY));
        }
    }

    private static SensorCameraInfo ToSensorCameraInfo(CalibrationParameters parameters) {
        return new SensorCameraInfo(parameters.GetWidth(), parameters.GetHeight());
    }

    private static SensorCameraInfo ToSensorCameraInfo(CalibrationState state) {
        return new SensorCameraInfo(state.GetWidth(), state.GetHeight());
    }

    private static float ToFloat(double value) {
        if (double.IsNaN(value)) {
            return float.NaN;
        }
        if (double.IsPositiveInfinity(value)) {
            return float.PositiveInfinity;
        }
        if (double.IsNegativeInfinity(value)) {
            return float.NegativeInfinity;
        }
        if (value <= -3.4028234663852886e+38) {
            return float.MinValue;
        }
        if (value >= 3.4028234663852886e+38) {
            return float.MaxValue;
        }
        return (float)value;
    }

    private TimeSpan[] GetFrameTimestamps() {
        object[] args = new object[] { this };
        return (TimeSpan[])global::ResourceLoader.GetInvoker().Evaluate(global::ResourceLoader.GetResourceStream(), ">.1lKYd(JK", args);
    }

    public IMotionSource[] ICharacterMocaps {
        get {
            return CharacterMocaps;
        }
    }

    public TrackingOptions TrackingOptions {
        get {
            return Scene.TrackingOptions;
        }
    }

    public Animation2.JointLimits.JointLimitsType JointLimitsTypeAsEnum {
        get {
            return Scene.JointLimitsType;
        }
    }

    public bool HasDepth {
        get {
            return Scene.IsDepthVideo;
        }
    }

    public Dispatcher Dispatcher {
        get {
            return uiDispatcher;
        }
    }

    public SharpDX.Toolkit.Graphics.GraphicsDevice GraphicsDevice {
        get {
            return graphicsDevice;
        }
    }

    public ISceneController AnimationEditor {
        get {
            return animationEditor;
        }
    }

    public CharacterPoseController[] CharacterMocaps {
        get {
            return characterMocaps;
        }
    }

    public int CharacterCount {
        get {
            return Project.GetCharacters().Length;
        }
    }

    public bool ContainsMultipleCharacters {
        get {
            return CharacterCount > 1;
        }
    }

    public Character3D GetCharacter3D(int index) {
        return characterMocaps[index].GetCharacter();
    }

    public Character3D Character3D {
        get {
            return Scene.Character3D;
        }
    }

    private SceneJobQueue GetJobQueue() {
        return cameraRig;
    }

    private void SetJobQueue(SceneJobQueue value) {
        cameraRig = value;
        RaisePropertyChanged(ResourceStrings4.GetString(-194625264));
    }

    protected override void RaisePropertyChanged([CallerMemberName] string propertyName = null) {
        base.RaisePropertyChanged(propertyName);
        if (propertyName == null) {
            return;
        }
        if (propertyName == ResourceStrings4.GetString(-194638326) || propertyName == ResourceStrings4.GetString(-194625264)) {
            RaisePropertyChanged(ResourceStrings4.GetString(-194529965));
            Scene.IsInEditMode = !IsPlayingOrProcessing;
        } else if (propertyName == ResourceStrings4.GetString(-194623410)) {
            RaisePropertyChanged(ResourceStrings4.GetString(-194617814));
        } else if (propertyName == ResourceStrings4.GetString(-194617845)) {
            Dispatcher.BeginInvoke(new Action(ShowAboutDialog));
        } else if (propertyName == ResourceStrings4.GetString(-194624152)) {
            UpdateBiomechTabVisibility();
        } else if (propertyName == ResourceStrings4.GetString(-194637849)) {
            ResetMovementDirectionToCurrentFrame();
            if (Project != null && Project.GetSubKind() == ProjectSubKind.Calibration && !Project.ProjectDescriptor.IsCalibrationAllowed()) {
                RaisePropertyChanged(ResourceStrings4.GetString(-194625204));
                RaisePropertyChanged(ResourceStrings4.GetString(-194625169));
                RaisePropertyChanged(ResourceStrings4.GetString(-194625151));
                RaisePropertyChanged(ResourceStrings4.GetString(-194625111));
                CurrentMarkerIndex = Project.GetMarkersPerFrame() > 1 ? -1 : 0;
            }
        } else if (propertyName == ResourceStrings4.GetString(-194624707)) {
            if (Project != null && Project.GetSubKind() == ProjectSubKind.Calibration && !Project.ProjectDescriptor.IsCalibrationAllowed()) {
                RaisePropertyChanged(ResourceStrings4.GetString(-194625204));
                RaisePropertyChanged(ResourceStrings4.GetString(-194625169));
                RaisePropertyChanged(ResourceStrings4.GetString(-194625151));
                RaisePropertyChanged(ResourceStrings4.GetString(-194625111));
            }
        }
    }

    public CharacterViewport Scene {
        get {
            return scene;
        }
    }

    public double CurrentPoseCost {
        get {
            return currentPoseCost;
        }
        set {
            currentPoseCost = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194617718));
        }
    }

    public int SelectedCharacterIndex {
        get {
            return scene.SelectedCharacterIndex;
        }
        set {
            scene.SelectedCharacterIndex = value;
        }
    }

    private void OnSelectedCharacterChanged(object sender, EventArgs e) {
        if (project != null) {
            project.activeCharacterIndex = scene.SelectedCharacterIndex;
        }
        RaisePropertyChanged(ResourceStrings4.GetString(-194529921));
        RaisePropertyChanged(ResourceStrings4.GetString(-194567937));
        RaisePropertyChanged(ResourceStrings4.GetString(-194623243));
        RaisePropertyChanged(ResourceStrings4.GetString(-194622947));
        RaisePropertyChanged(ResourceStrings4.GetString(-194623269));
        RaisePropertyChanged(ResourceStrings4.GetString(-194623264));
        RefreshAllPanels();
    }

    public bool ShowVideo {
        get {
            return scaleSetting.IsActive();
        }
        set {
            scaleSetting.SetActive(value);
        }
    }

    public float VideoOpacity {
        get {
            return scaleSetting.GetValue();
        }
        set {
            scaleSetting.SetValue(value);
        }
    }

    public bool ShowDepth {
        get {
            return depthLayer.IsActive();
        }
        set {
            depthLayer.SetActive(value);
        }
    }

    public float DepthOpacity {
        get {
            return depthLayer.GetValue();
        }
        set {
            depthLayer.SetValue(value);
        }
    }

    public bool ShowSkin {
        get {
            return scene.CharacterArrayVisualizer.ShowSkin;
        }
        set {
            if (value != ShowSkin) {
                scene.CharacterArrayVisualizer.ShowSkin = value;
                scene.TargetCharacterArrayVisualizer.ShowSkin = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194622649));
                if (value && SkinOpacity < 0.1f) {
                    SkinOpacity = 0.5f;
                }
            }
        }
    }

    public float SkinOpacity {
        get {
            return scene.SkinOpacity;
        }
        set {
            if (value != SkinOpacity) {
                scene.SkinOpacity = value;
                RaisePropertyChanged(ResourceStrings4.GetString(-194622634));
                ShowSkin = value >= 0.1f;
            }
        }
    }

    public bool ShowBones {
        get {
            return scene.CharacterArrayVisualizer.ShowBones;
        }
        set {
            CharacterCollection visualizer = scene.CharacterArrayVisualizer;
            visualizer.ShowBones = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194622600));
        }
    }

    public bool ShowPredictedPose {
        get {
            return scene.CharacterArrayVisualizer.ShowPredictedPose;
        }
        set {
            CharacterCollection visualizer = scene.CharacterArrayVisualizer;
            visualizer.ShowPredictedPose = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194617712));
        }
    }

    public bool ShowLimits {
        get {
            return scene.CharacterArrayVisualizer.ShowLimits;
        }
        set {
            CharacterCollection visualizer = scene.CharacterArrayVisualizer;
            visualizer.ShowLimits = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194617672));
        }
    }

    public bool ShowCollisionObjects {
        get {
            return scene.CharacterArrayVisualizer.ShowCollisionObjects;
        }
        set {
            CharacterCollection visualizer = scene.CharacterArrayVisualizer;
            visualizer.ShowCollisionObjects = value;
            RaisePropertyChanged(ResourceStrings4.GetString(-194622584));
        }
    }
}
