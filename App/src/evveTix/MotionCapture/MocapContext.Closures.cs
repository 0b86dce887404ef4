/*
 * Holds MocapContext's event handlers, small accessors and a set of private nested holder classes.
 * The enclosing class fills a holder's public fields, then passes one of its methods on as a
 * callback, predicate or event handler. Several handlers raise CalibrationChanged with a
 * CalibrationEventArgs built from the current calibration task or from the incoming args, and
 * others clear the calibration task when the sender is that task. The holders each carry a small
 * piece of captured state, such as an owner, offsets, a file path or flags. They run steps like
 * resampling frames from a file's frame times, rebuilding the window title, binding a calibration
 * and reporting completion, or switching opacity off while remembering the old value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture.Calibration;
using evveTix.Optics;
using evveTix.Video;
using cymeRo.Communication.Realtime;
using SDXV3 = SharpDX.Vector3;

namespace evveTix.MotionCapture
{
    public sealed partial class MocapContext: ContextBase, IDisposable
    {
        /// <summary>
        /// True only when f is a ground-plane frame and stop lies beyond CurrentFrame. With
        /// CurrentFrame 10, stop 10 gives false and stop 11 gives f.IsGroundPlane.
        /// </summary>
        private bool GroundPlaneBeforeFrame(CalibrationFrame f, int stop)
        {
            if (stop <= CurrentFrame)
                return false;

            return f.IsGroundPlane;
        }

        /// <summary>
        /// Mirror of GroundPlaneBeforeFrame that needs stop below CurrentFrame. A stop equal to
        /// CurrentFrame fails both predicates, so neither one ever matches the current frame
        /// itself.
        /// </summary>
        private bool GroundPlaneAfterFrame(CalibrationFrame f, int stop)
        {
            if (stop >= CurrentFrame)
                return false;

            return f.IsGroundPlane;
        }
        
        /// <summary>
        /// A project load is treated as a refresh with the reload flag false; ForwardedHandler
        /// supplies a captured flag instead.
        /// </summary>
        private void HandleProjectLoaded(object sender, EventArgs e)
        {
            OnProjectRefreshed(sender, e, false);
        }
        
        /// <summary>
        /// Listeners are notified first, while the calibration task still exists, so the args carry
        /// its calibration and ask for the skeleton to be invalidated. If the task were cleared
        /// before this, the null check would skip the notification. Tracking is stopped whatever
        /// device was removed.
        /// </summary>
        private void HandleCurrentDeviceRemoved(object sender, EventArgs e)
        {
            if (CalibrationChanged != null && GetCalibrationTask() != null)
            {
                EventHandler<CalibrationEventArgs> handler = CalibrationChanged;
                object sender2 = sender;
                CalibrationEventArgs e2 = new CalibrationEventArgs();
                // GetCalibrationTask is called again here rather than cached, so it relies on the
                // task not changing between the check above and this read.
                e2.SetCalibration(GetCalibrationTask().GetCalibration());
                e2.SetInvalidateSkeleton(true);
                handler(sender2, e2);
            }

            // The task is only dropped when the removed device is the calibration task object
            // itself; other removals keep it.
            if (sender == GetCalibrationTask())
            {
                SetCalibrationTask(null);
            }
            StopAllTracking();
        }

        /// <summary>
        /// Returns whether the error was consumed. With no calibration task it returns false and
        /// shows nothing, leaving the caller to deal with it. Otherwise it shows the exception
        /// message, then stops and clears the task.
        /// </summary>
        private bool HandleError(Exception ex)
        {
            if (GetCalibrationTask() == null)
                return false;

            MessageService.ShowError(StringLookup.Get(-2113655680), ex.Message);

            // The task is stopped before it is cleared.
            GetCalibrationTask().Stop();
            GetCalibrationTask().Clear();
            return true;
        }

        /// <summary>
        /// Selecting a device is handled as the end of the current calibration step.
        /// </summary>
        private void HandleDeviceSelected(object sender, EventArgs e)
        {
            OnCalibrationStepFinished(sender);
        }

        /// <summary>
        /// Takes the calibration from the event args, not from the task, and always asks listeners
        /// to invalidate the skeleton.
        /// </summary>
        private void RaiseFrameUpdated(object sender, ActionEventArgs e)
        {
            if (CalibrationChanged != null)
            {
                EventHandler<CalibrationEventArgs> handler = CalibrationChanged;
                object sender2 = sender;
                CalibrationEventArgs e2 = new CalibrationEventArgs();
                e2.SetCalibration(e.GetCalibration());
                e2.SetInvalidateSkeleton(true);
                handler(sender2, e2);
            }
        }

        /// <summary>
        /// Reads the calibration from the current task, so a task must exist whenever listeners are
        /// attached. A summary computed from Project is attached unless the task was cancelled, in
        /// which case the result is null. Unlike the other raisers, it does not set the skeleton
        /// invalidation flag.
        /// </summary>
        private void RaiseFrameUpdatedWithProject(object sender, EventArgs e)
        {
            if (CalibrationChanged != null)
            {
                EventHandler<CalibrationEventArgs> handler = CalibrationChanged;
                object sender2 = sender;
                CalibrationEventArgs e2 = new CalibrationEventArgs();
                e2.SetCalibration(GetCalibrationTask().GetCalibration());
                e2.SetResult(GetCalibrationTask().IsCancelled() ? null : CalibrationSummary.Compute(Project));
                handler(sender2, e2);
            }
        }

        /// <summary>
        /// Unlike HandleCurrentDeviceRemoved, this raises no event and leaves tracking running; it
        /// only drops the task when the task is the sender.
        /// </summary>
        private void HandleDeviceDisconnected(object sender, EventArgs e)
        {
            if (sender == GetCalibrationTask())
            {
                SetCalibrationTask(null);
            }
        }
        
        /// <summary>
        /// Raises a property change for one fixed looked-up name, ignoring sender and args.
        /// </summary>
        private void LogStatus(object sender, EventArgs e)
        {
            OnPropertyChanged(StringLookup.Get(-2113656057));
        }
        
        /// <summary>
        /// Reads the live value from the scene; the counterpart of GetDepthOpacity below.
        /// </summary>
        private float GetVideoOpacity()
        {
            return scene.VideoOpacity;
        }

        private float GetDepthOpacity()
        {
            return scene.DepthOpacity;
        }

        /// <summary>
        /// Resolution always comes from info. Field of view comes from info when HasFieldOfView is
        /// true, otherwise from the project camera at depthCameraIndex. Position, rotation and
        /// model name always come from that project camera, so the index must be valid for
        /// Project.GetCameras() even when info has a field of view.
        /// </summary>
        private Camera CreateCamera(CameraInfo info, int depthCameraIndex)
        {
            Camera depthCamera = new Camera
            {
                ResolutionWidth = info.GetWidth(),
                ResolutionHeight = info.GetHeight(),
            };

            // Both angles use the same HasFieldOfView test, so horizontal and vertical always come
            // from the same source. The nullable .Value is only read on the branch where that test
            // is true.
            depthCamera.HorizontalFieldOfViewInDegrees = CameraHelpers.HasFieldOfView(info) ? (float)info.GetHorizontalFov().Value : Project.GetCameras()[depthCameraIndex].HorizontalFieldOfViewInDegrees;
            depthCamera.VerticalFieldOfViewInDegrees = CameraHelpers.HasFieldOfView(info) ? (float)info.GetVerticalFov().Value : Project.GetCameras()[depthCameraIndex].VerticalFieldOfViewInDegrees;

            depthCamera.Position = Project.GetCameras()[depthCameraIndex].Position;
            depthCamera.Rotation = Project.GetCameras()[depthCameraIndex].Rotation;
            depthCamera.ModelName = Project.GetCameras()[depthCameraIndex].ModelName;
            return depthCamera;
        }

        private ModelAsset LoadModel(string name)
        {
            // Delegates to CreateTransferProfileAsset with a fixed looked-up second argument.
            var model = CreateTransferProfileAsset(name, StringLookup.Get(-2113655656));
            return model;
        }

        /// <summary>
        /// An index at or past Entries.Count returns false instead of throwing; otherwise the
        /// result is ShouldAbortTracking for that entry.
        /// </summary>
        private bool IsCatalogEntrySelected(int index)
        {
            if (index >= Catalog.Entries.Count)
                return false;

            return ShouldAbortTracking(Catalog.Entries[index]);
        }

        /// <summary>
        /// Same ShouldAbortTracking test, applied to the catalog's selected entry instead of an
        /// indexed one.
        /// </summary>
        private bool HasSelectedCatalogItem()
        {
            return ShouldAbortTracking(Catalog.Selected);
        }


        #region Nested types
        
        #region Nested type: BackfillState

        /// <summary>
        /// Picks a frame time relative to Range.CurrentIndex. SampleTime returns
        /// FrameTimes[CurrentIndex - FrameOffset + SampleOffset], and its argument plays no part in
        /// the index. For example, CurrentIndex 8, FrameOffset 3 and SampleOffset 1 give index 6.
        /// PadState does the same counting from the end of the list.
        /// </summary>
        private sealed class BackfillState
        {
            public int FrameOffset;
            public int SampleOffset;
            public AlignmentState Range;
            public Func<TimeSpan,TimeSpan> Transform;

            internal TimeSpan SampleTime(TimeSpan datetime)
            {
                return Range.FrameTimes[Range.CurrentIndex - FrameOffset + SampleOffset];
            }
        }
        #endregion


        #region Nested type: CharacterLoader

        /// <summary>
        /// TryLoadCharacter writes the match straight into Builder.LoadedCharacter through the out
        /// parameter, so Builder must be set first. On failure, that field holds whatever
        /// TryGetCharacter assigned.
        /// </summary>
        private sealed class CharacterLoader
        {
            public LookupKey Source;
            public HeaderBuilder Builder;

            internal bool TryLoadCharacter(ItemMatcher matcher)
            {
                return matcher.TryGetCharacter(Source, out Builder.LoadedCharacter);
            }
        }
        #endregion

        #region Nested type: AlignmentState
        
        /// <summary>
        /// Time window over FrameTimes with inclusive bounds. IsAfterStart compares with the first
        /// entry, so FrameTimes must hold at least one time. IsBeforeEnd accepts a time equal to
        /// EndTime.
        /// </summary>
        private sealed class AlignmentState
        {
            public List<TimeSpan> FrameTimes;
            public TimeSpan EndTime;
            public int CurrentIndex;
            public int StartIndex;
            public int Offset;

            internal bool IsAfterStart(TimeSpan datetime)
            {
                return datetime >= FrameTimes[0];
            }

            internal bool IsBeforeEnd(TimeSpan datetime)
            {
                return datetime <= EndTime;
            }

            /// <summary>
            /// StartIndex is one-based here: StartIndex 1 reads Frames[0]. The header's stored
            /// frame is not handed out; the result of Copy() is returned.
            /// </summary>
            internal CaptureFrame GetFrame(evveTix.MotionCapture.Persistence.CharacterHeader hdr)
            {
                return hdr.Frames[StartIndex - 1].Copy();
            }
        }
        #endregion

        #region Nested type: NameReader
        
        /// <summary>
        /// Captures the name produced by NameSource.TryGetName so a bool-returning method can serve
        /// as a predicate while keeping the value.
        /// </summary>
        private sealed class NameReader
        {
            public string Name;

            internal bool TryReadName(NameSource source)
            {
                return source.TryGetName(out Name);
            }
        }
        #endregion

        #region Nested type: SensorContext
        
        /// <summary>
        /// Builds numbered gyro sensors that share the whole Characters array.
        /// </summary>
        private sealed class SensorContext
        {
            public evveTix.CharacterAnimation.Character3D[] Characters;
            public evveTix.MotionCapture.Persistence.GyroSensorHeader[] GyroHeaders;

            /// <summary>
            /// i is one-based against GyroHeaders, so i 1 uses GyroHeaders[0]. When GyroHeaders is
            /// null or i exceeds its length, the sensor keeps its default Header.
            /// </summary>
            internal GyroSensor CreateSensor(int i)
            {
                GyroSensor item = new GyroSensor(i, Characters);
                evveTix.MotionCapture.Persistence.GyroSensorHeader cameraParameters = GyroHeaders != null
                    && i <= GyroHeaders.Length
                        ? GyroHeaders[i - 1]
                        : null;
                if (cameraParameters != (evveTix.MotionCapture.Persistence.GyroSensorHeader)null)
                    item.Header = cameraParameters;
                return item;
            }
        }
        #endregion

        #region Nested type: ErrorReporter

        /// <summary>
        /// Shows ErrorText in an error dialog owned by the main window, with a fixed looked-up
        /// caption. ErrorNotifier below does the same with the same caption.
        /// </summary>
        private sealed class ErrorReporter
        {
            #region Public Fields and Properties
            public string ErrorText;

            public MocapContext Owner;
            #endregion

            #region Methods

            internal void ReportError()
            {
                MessageService.ShowError(Owner.mainWindow, StringLookup.Get(-2113652361), ErrorText);
            }

            #endregion

        }
        #endregion

        #region Nested type: FrameCountFilter

        /// <summary>
        /// The length becomes null when Source is null or GetFrames returns null. The matcher
        /// decides how a null count is judged.
        /// </summary>
        private sealed class FrameCountFilter
        {
            public ClipSource Source;

            internal bool MatchesFrameCount(ItemMatcher matcher)
            {
                ClipSource clipSource = Source;
                int? length = (clipSource != null ? clipSource.GetFrames() : null)?.Length;
                return matcher.MatchesCount(length);
            }
        }
        #endregion

        #region Nested type: OpacityBinding

        /// <summary>
        /// Wraps a getter and setter pair with an on/off switch. Switching off saves the current
        /// value and applies 0. Switching on restores the saved value, or 0.5 when the saved value
        /// is below 0.1. For example, opacity 0.05 switched off stores 0.05, and switching on
        /// applies 0.5.
        /// </summary>
        private sealed class OpacityBinding
        {
            #region Private Fields
            private readonly MocapContext owner;
            private readonly string parameterName;
            private readonly Action<float> setter;
            private readonly Func<float> getter;
            private float storedValue;
            /// <summary>
            /// Starts enabled, with storedValue 0 until the first switch-off.
            /// </summary>
            private bool isEnabled = true;
            #endregion

            #region Constructors
            public OpacityBinding(MocapContext mocapContext, string name, Action<float> setValue, Func<float> getValue)
            {
                owner = mocapContext;
                parameterName = name;
                setter = setValue;
                getter = getValue;
            }
            #endregion

            #region Methods
            public bool IsEnabled()
            {
                return isEnabled;
            }

            /// <summary>
            /// The early return matters. A second disable would otherwise read the getter, which
            /// now returns 0, and overwrite the saved value; a later enable would then fall back to
            /// 0.5.
            /// </summary>
            public void SetEnabled(bool flag)
            {
                if (flag == isEnabled)
                    return;

                isEnabled = flag;
                // Two notifications are raised: the prefixed name for the enabled state, and the
                // suffixed name for the value.
                owner.OnPropertyChanged(StringLookup.Get(-2113652654) + parameterName);
                if (flag)
                {
                    setter(storedValue >= 0.1f ? storedValue : 0.5f);
                }
                else
                {
                    storedValue = getter();
                    setter(0.0f);
                }

                owner.OnPropertyChanged(parameterName + StringLookup.Get(-2113652641));
            }

            /// <summary>
            /// While disabled, reports the saved value rather than the 0 actually applied, so
            /// callers see what would be restored.
            /// </summary>
            public float GetValue()
            {
                return isEnabled ? getter() : storedValue;
            }

            /// <summary>
            /// An exact float comparison guards the update. While disabled, the new value only
            /// replaces storedValue. SetEnabled(value &gt;= 0.1) then switches state: disabled plus
            /// SetValue(0.6) stores 0.6 and enabling applies it. Enabled plus SetValue(0.05)
            /// applies 0.05, then disabling saves 0.05 and applies 0.
            /// </summary>
            public void SetValue(float value)
            {
                if (value != (float)GetValue())
                {
                    if (IsEnabled())
                        setter(value);
                    else
                        storedValue = value;
                    owner.OnPropertyChanged(parameterName + StringLookup.Get(-2113652641));
                    SetEnabled(value >= 0.1f);
                }
            }

            #endregion
        }
        #endregion

        #region Nested type: ErrorNotifier

        private sealed class ErrorNotifier
        {
            #region Public Fields and Properties
            public string ErrorText;

            public MocapContext Owner;
            #endregion

            #region Methods

            internal void ShowError()
            {
                MessageService.ShowError(Owner.mainWindow, StringLookup.Get(-2113652361), ErrorText);
            }

            #endregion
        }
        #endregion

        #region Nested type: FrameRateImporter

        /// <summary>
        /// Reads per-camera frame times and the frame rate from FilePath. It sets the project's
        /// rate and time per frame before resampling. For example, 25 fps gives 1/25 s, which is 40
        /// ms per frame. Succeeded records the result of TryResampleFrames.
        /// </summary>
        private sealed class FrameRateImporter
        {
            public MocapContext Owner;
            public string FilePath;
            public bool Succeeded;

            internal void ApplyFrameRate()
            {
                double num1;
                List<TimeSpan[]> startFrameTimeOffsetsPerCamera = Owner.ReadFrameTimes(FilePath, out num1);
                Owner.Project.FrameRate = num1;
                Owner.Project.SetTimePerFrame(TimeSpanHelper.FromSecondsPrecise(1d / num1));
                Succeeded = Owner.TryResampleFrames(startFrameTimeOffsetsPerCamera);
            }
        }

        #endregion

        #region Nested type: ForwardedHandler
        
        /// <summary>
        /// Captures a reload flag so a plain EventHandler-shaped method can call OnProjectRefreshed
        /// with it.
        /// </summary>
        private sealed class ForwardedHandler
        {
            public MocapContext Owner;
            public bool IsReload;

            internal void Forward(object sender, EventArgs e)
            {
                Owner.OnProjectRefreshed(sender, e, IsReload);
            }
        }
        #endregion

        #region Nested type: TitleUpdater
         
        private sealed class TitleUpdater
        {
            #region Public Fields and Properties
            public MocapContext Owner;

            public string ExportPath;
            public string UpdateGuid;
            #endregion

            #region Methods

            /// <summary>
            /// Records ExportPath on the owner and builds the title from lastSavePath. A non-empty
            /// export path is appended between two looked-up strings. The project part uses
            /// ProjectFileName, or VideoFileName when that is empty, plus a marker when there are
            /// unsaved changes, and is placed before a separator. The title is assigned only when
            /// it differs, and AppUpdateGuid is set last.
            /// </summary>
            internal void UpdateTitle()
            {
                Owner.lastExportPath = ExportPath;
                string text = Owner.lastSavePath;
                if (!string.IsNullOrEmpty(ExportPath))
                    text = string.Concat(text, StringLookup.Get(-2113652572), ExportPath, StringLookup.Get(-2113587460));

                string text2 = string.Empty;
                if (Owner.Project != null)
                {
                    text2 = Owner.Project.ProjectFileName;
                    if (string.IsNullOrEmpty(text2))
                        text2 = Owner.Project.VideoFileName;
                    if (Owner.ProjectHasUnsavedChanges)
                        text2 += StringLookup.Get(-2113594733);
                }

                if (!string.IsNullOrEmpty(text2))
                    text = string.Concat(text2, StringLookup.Get(-2113652561), text);

                if (Owner.mainWindow.Title != text)
                    Owner.mainWindow.Title = text;

                Owner.AppUpdateGuid = UpdateGuid;
            }

            #endregion
        }

        #endregion

        #region Nested type: HeaderBuilder
        
        /// <summary>
        /// LoadedCharacter is filled by CharacterLoader and is not read by BuildHeader.
        /// </summary>
        private sealed class HeaderBuilder
        {
            public CharacterData LoadedCharacter;
            public MocapContext Owner;

            /// <summary>
            /// Both hand tracks span the whole project, with the project's Duration and
            /// TimePerFrame, so they match the project timeline at build time.
            /// </summary>
            internal evveTix.MotionCapture.Persistence.CharacterHeader BuildHeader(evveTix.CharacterAnimation.ActorAppearance appearance)
            {
                return new evveTix.MotionCapture.Persistence.CharacterHeader
                {
                    Appearance = appearance,
                    RHandTrack = new evveTix.CharacterAnimation.TimelineTrack {
                        Duration = Owner.project.Duration,TimePerFrame = Owner.project.GetTimePerFrame()
                    },
                    LHandTrack = new evveTix.CharacterAnimation.TimelineTrack {
                        Duration = Owner.project.Duration,TimePerFrame = Owner.project.GetTimePerFrame()
                    }
                };
            }
        }
        #endregion

        #region Nested type: ProcessRunner

        private sealed class ProcessRunner
        {
            public LookupKey Tracker;
            public bool Result;
            public MocapProject Calibration;
            public bool ApplyDefaults;
            public CompletionHandler Completion;

            /// <summary>
            /// Stores the matcher's flag for Tracker in Result through the out parameter.
            /// </summary>
            internal bool TryProcess(ItemMatcher matcher)
            {
                return matcher.TryGetFlag(Tracker, out Result);
            }

            /// <summary>
            /// The callback may cancel, or, when ApplyDefaults is set, refuse the key; both return
            /// before the scene is cleared. The finally block still reports Complete(false) for
            /// them. On success, completed is set before Complete(true), so the finally block does
            /// not also report false. An exception from the bind resets the scene and calls Fail,
            /// then the finally block calls Complete(false) as well. Exceptions from ClearScene or
            /// CreateCommand are not caught here.
            /// </summary>
            internal void Execute()
            {
                BindAction action = default;
                bool completed = false;
                try
                {
                    if (Completion.Callback != null)
                    {
                        action = Completion.Callback.CreateCommand(Calibration);
                        if (action == BindAction.Cancel)
                            return;
                        if (ApplyDefaults && !Completion.Callback.CanHandle(Completion.Key))
                            return;
                    }

                    Completion.Owner.ClearScene();
                    try
                    {
                        bool replace = action == BindAction.Replace;
                        // Defaults are only applied to an unlocked tracker that has a calibration.
                        // The camera system is reset and raised 0.025 on Y, then the calibration
                        // is refreshed after binding.
                        if (ApplyDefaults && Tracker.HasCalibration() == true && !Tracker.IsLocked())
                        {
                            Calibration.GetCameraSystem().Reset();
                            Calibration.GetCameraSystem().CameraSystemTranslation = new SDXV3(0.0f, 0.025f, 0.0f);
                            Completion.Owner.SendBindMessage(Calibration, Completion.Callback, replace);
                            Completion.Owner.RefreshCalibration(false, true);
                        }
                        else
                        {
                            Completion.Owner.SendBindMessage(Calibration, Completion.Callback, replace);
                        }

                        completed = true;
                        if (Completion.Callback != null)
                            Completion.Callback.Complete(true);
                    }
                    catch (Exception ex)
                    {
                        Completion.Owner.ResetScene(false);
                        if (Completion.Callback != null)
                            Completion.Callback.Fail(ex);
                    }
                }
                finally
                {
                    if (!completed && Completion.Callback != null)
                        Completion.Callback.Complete(false);
                }
            }
        }
        #endregion

        #region Nested type: PadState
        
        /// <summary>
        /// Counts from the end of the list: the index is FrameTimes.Count - FrameOffset +
        /// SampleOffset. For example, Count 10, FrameOffset 2 and SampleOffset 0 give index 8. The
        /// argument is not used.
        /// </summary>
        private sealed class PadState
        {
            public int FrameOffset;

            public int SampleOffset;

            public AlignmentState Range;
            public Func<TimeSpan,TimeSpan> Transform;

            internal TimeSpan SampleTime(TimeSpan datetime)
            {
                return Range.FrameTimes[Range.FrameTimes.Count - FrameOffset + SampleOffset];
            }
        }

        #endregion

        #region Nested type: ModeSwitchHandler

        private sealed class ModeSwitchHandler
        {
            #region Public Fields and Properties
            public MocapContext Owner;

            public bool UseCameraCalibration;

            public int TargetIndex;
            #endregion

            #region Methods

            /// <summary>
            /// Does nothing when ApplyDetectionSettings reports failure. Otherwise it starts camera
            /// or skeleton calibration at step 1 for TargetIndex, depending on
            /// UseCameraCalibration.
            /// </summary>
            internal void OnFrameSelected(object sender, ActionEventArgs e)
            {
                if (!Owner.ApplyDetectionSettings())
                    return;
                if (UseCameraCalibration)
                    Owner.StartCameraCalibration(1, TargetIndex);
                else
                    Owner.StartSkeletonCalibration(1, TargetIndex);
            }

            /// <summary>
            /// Runs the calibration pipeline only after detection settings were applied
            /// successfully.
            /// </summary>
            internal void OnPlaybackReset(object sender, ActionEventArgs e)
            {
                if (!Owner.ApplyDetectionSettings())
                    return;
                Owner.RunCalibrationPipeline(true);
            }

            /// <summary>
            /// Forwards the calibration from the args, with skeleton invalidation, in the same way
            /// as RaiseFrameUpdated.
            /// </summary>
            internal void RaiseRequest(object sender, ActionEventArgs e)
            {
                if (Owner.CalibrationChanged != null)
                {
                    EventHandler<CalibrationEventArgs> handler = Owner.CalibrationChanged;
                    object sender2 = sender;
                    CalibrationEventArgs e2 = new CalibrationEventArgs();
                    e2.SetCalibration(e.GetCalibration());
                    e2.SetInvalidateSkeleton(true);
                    handler(sender2, e2);
                }
            }
            #endregion

        }
        #endregion

        #region Nested type: WarningReporter

        private sealed class WarningReporter
        {
            #region Public Fields and Properties
            public string WarningText;

            public MocapContext Owner;
            #endregion

            #region Methods

            /// <summary>
            /// Same dialog pattern as the error holders, but shown as a warning with its own
            /// looked-up caption.
            /// </summary>
            internal void ShowWarning()
            {
                MessageService.ShowWarning(Owner.mainWindow, StringLookup.Get(-2113652405), WarningText);
            }

            #endregion
        }
        #endregion

        #region Nested type: CleanExportState

        private sealed class CleanExportState
        {
            #region Public Fields and Properties
            public ExportViewState ViewState;

            public MocapContext Owner;

            public bool ShowDimensions;
            #endregion

            #region Methods

            /// <summary>
            /// ShowViewportDimensions is assigned after the view state is applied, so the captured
            /// flag is the value that remains.
            /// </summary>
            internal void ApplyViewportSettings()
            {
                ViewState.Apply(Owner);
                Owner.ShowViewportDimensions = ShowDimensions;
            }

            #endregion
        }
        #endregion

        #region Nested type: PredicateFilter

        private sealed class PredicateFilter
        {
            public FilterCriteria Criteria;

            /// <summary>
            /// An inactive matcher is rejected without testing Criteria.
            /// </summary>
            internal bool Matches(ItemMatcher state)
            {
                return state.IsActive()
                       && state.Matches(Criteria);
            }
        }
        #endregion

        #region Nested type: InterpolationContext

        private sealed class InterpolationContext
        {
            public double Ratio;
            public FrameCursor Context;

            /// <summary>
            /// Blends the adjacent frames at StartIndex + Offset - 1 and StartIndex + Offset, so
            /// the second index must be inside header.Frames. Ratio is narrowed to float.
            /// </summary>
            internal CaptureFrame GetInterpolatedFrame(evveTix.MotionCapture.Persistence.CharacterHeader header)
            {
                var session = Context.Session;
                var first = header.Frames[session.StartIndex + session.Offset - 1];
                var second = header.Frames[session.StartIndex + session.Offset];
                return MocapContext.BlendFrames(first, second, (float)Ratio);
            }

            /// <summary>
            /// Adds Ratio times End's ticks to Start. For example, Start 1 s, End 2 s and Ratio 0.5
            /// give 2 s. The time argument is not used.
            /// </summary>
            internal TimeSpan ScaleTime(TimeSpan time)
            {
                return new TimeSpan(Context.Start.Ticks + (long)(Ratio * Context.End.Ticks));
            }
        }
        #endregion


        #region Nested type: CompletionHandler

        private sealed class CompletionHandler
        {
            #region Public Fields and Properties
            public CharacterReference Callback;
            public string Key;
            public MocapContext Owner;
            #endregion

            #region Methods

            /// <summary>
            /// Reports an unfinished completion unless the owner is already disposed. Callback must
            /// be non-null here.
            /// </summary>
            internal void Finish()
            {
                if (Owner.IsDisposed)
                    return;

                Callback.Complete(false);
            }

            #endregion
        }
        #endregion

        #region Nested type: DispatchState

        private sealed class DispatchState
        {
            #region Public Fields and Properties
            public MocapContext Owner;

            public float FramesPerSecond;
            #endregion

            #region Methods

            internal void ApplyFps()
            {
                // Pushes the captured camera rate into the owner's live status.
                Owner.LiveStatus.CameraFramesPerSecond = FramesPerSecond;
            }

            #endregion
        }

        #endregion

        #region Nested type: ExportPartState
        
        private sealed class ExportPartState
        {
            public MocapContext Owner;
            public int FrameIndex;

            public string Path;

            public evveTix.CharacterAnimation.TimelineClip Clip;

            public AviEncodingSettings EncodingSettings;

            public Action OnComplete;

            /// <summary>
            /// Switches skin opacity to 1 when num reaches half the frame rate rounded up: 13 at 25
            /// fps, 15 at 30 fps.
            /// </summary>
            internal void OnFrameReached(int num)
            {
                if (num == (int)Math.Ceiling(Owner.Project.FrameRate / 2.0))
                    Owner.SkinOpacity = 1f;
            }

            internal void StartEncoding(object sender, ActionEventArgs e)
            {
                // Chains the next part: it exports part FrameIndex + 1 with the same path, clip,
                // settings and completion action.
                Owner.ExportVideoPart(FrameIndex + 1, Path, Clip, EncodingSettings, OnComplete);
            }

            internal void InvokeCompletion(object sender, ActionEventArgs e)
            {
                OnComplete();
            }
        }
        #endregion

        #region Nested type: ModelLoader

        private sealed class ModelLoader
        {
            public ModelAsset Model;
            public string Name;
            public MocapContext Owner;
            public Action Callback;

            internal void LoadModel()
            {
                // Loads the model by name on the owner's graphics device.
                Model.Load(Name, Owner.GraphicsDevice);
            }

            internal void InvokeOnDispatcher()
            {
                // Queues Callback on the owner's dispatcher and blocks the calling thread until it
                // has run.
                Owner.Dispatcher.InvokeAsync(Callback).Wait();
            }
        }
        #endregion

        #region Nested type: HostFilter

        private sealed class HostFilter
        {
            public string[] Hosts;

            internal bool MatchesHost(LiveSourceInfo source)
            {
                // Compares host names case-insensitively with the invariant culture; Hosts must be
                // non-null.
                return Hosts.Contains(source.HostName,
                    StringComparer.InvariantCultureIgnoreCase);
            }
        }
        #endregion

        #region Nested type: BroadcastStarter

        private sealed partial class BroadcastStarter
        {
            #region Public Fields and Properties
            /// <summary>
            /// Plain public fields for starting a broadcast. Failed defaults to false, and Callback
            /// and CameraConverter default to null until set.
            /// </summary>
            public MocapContext Owner;

            public string SourceName;

            public bool Failed;

            public Action Callback;

            public Func<Camera,CameraFrame> CameraConverter;
            #endregion
        }

        #endregion

        #endregion
    }
}
