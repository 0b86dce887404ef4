using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using cytaRia;
using zensaNix;
namespace evveTix.MotionCapture.Realtime
{
    /// <summary>
    /// View-model of the LIVE progress indicator - shows the status 
    /// during the realtime processing. It's mainly a "view" of 
    /// the capture session state.
    /// </summary>
    public class LiveStatusViewModel : ViewModelBase
    {
        private static readonly TraceWriter _log = new TraceWriter(typeof(LiveStatusViewModel));

        /// <summary>
        /// The capture session whose state is shown and which controls recording.
        /// </summary>
        private readonly MotionCaptureSession _realtimeTarget;
        /// <summary>
        /// The total elapsed realtime processing time.
        /// </summary>
        private TimeSpan _elapsedTime;
        /// <summary>
        /// The latest elapsed time when at least <see cref="_UpdateDelay"/> seconds elapsed.
        /// </summary>
        private TimeSpan _latestMinuteElapsedTime = TimeSpan.Zero;
        /// <summary>
        /// The delay (in secs) to update the elapsed time during capture. Default to 1 sec.
        /// </summary>
        private double _UpdateDelay = 1.0;
        /// <summary>
        /// The stopwatch that is used to compute the elapsed recording time while recording.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _recordingTimer = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// The number of seconds the model needs to process single frame.
        /// </summary>
        private double _trackingSecondsPerFrame;
        
        /// <summary>
        /// The camera framerate.
        /// </summary>
        private double _cameraFramesPerSecond;
        /// <summary>
        /// The network framerate.
        /// </summary>
        private double _networkFramesPerSecond;
        
        /// <summary>
        /// Set to true while the realtime processing is running.
        /// </summary>
        private bool _inProgress;
        /// <summary>
        /// Set to true if recording has started.
        /// </summary>
        private bool _isRecording;




        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="captureTarget">The capture session.</param>
        internal LiveStatusViewModel(MotionCaptureSession captureTarget)
        {
            if (captureTarget == null)
                throw new ArgumentNullException(nameof(captureTarget));
            _realtimeTarget = captureTarget;
            // The disconnect and start commands are enabled only while processing runs and nothing
            // is being recorded. The OnPropertyChanged override re-queries them whenever
            // InProgress or IsRecording changes.
            _disconnectCommand = new DelegateCommand(Disconnect, () => InProgress && !IsRecording);
            _startRecordingCommand = new DelegateCommand(() => StartRecording(), 
                () => InProgress && !IsRecording);
            _stopRecordingCommand = new DelegateCommand(() => StopRecording(), 
                () => IsRecording);
            // The three last-recording commands depend only on HasLastRecording. The
            // LastRecordingResult setter is what re-queries them.
            _openLastRecordingCommand = new DelegateCommand(OpenLastRecording,
                () => HasLastRecording);
            _openLastRecordingInNewInstanceCommand = new DelegateCommand(
                OpenLastRecordingInNewInstance,
                () => HasLastRecording);
            _deleteLastRecordingCommand = new DelegateCommand(DeleteLastRecording,
                () => HasLastRecording);
        }

        #region Show/Hide

        /// <summary>
        /// Shows the form.
        /// </summary>
        public void Show()
        {
            // Resets every displayed value for a new session. IsRecording is cleared before
            // InProgress turns true, so start and disconnect become enabled only once the
            // recording state is already false.
            TrackingSecondsPerFrame = 0;
            ElapsedTime = TimeSpan.Zero;
            IsRecording = false;
            InProgress = true;
            // Reset explicitly here because setting ElapsedTime to zero never lowers this value.
            // The difference from the old value is negative, so the threshold check does not fire.
            _latestMinuteElapsedTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Hides the form.
        /// </summary>
        public void Hide()
        {
            // LastRecordingResult is kept, so the last recording can still be opened or deleted
            // after the panel is hidden.
            InProgress = false;
            IsRecording = false;
            ElapsedTime = TimeSpan.Zero;
        }

        #endregion



        #region General

        /// <summary>
        /// Command that disconnect service.
        /// </summary>
        public System.Windows.Input.ICommand DisconnectCommand => _disconnectCommand;

        public void Disconnect()
        {
            if (!InProgress)
                return;
            // The command's CanExecute already blocks this case. The throw covers direct calls.
            if (IsRecording)
                throw new ApplicationException("Cannot end realtime.");
            // Disconnecting only asks the session to stop tracking. InProgress stays true until
            // Hide is called.
            _realtimeTarget.StopTracking();
        }

        #endregion

        #region StartCommand



        #region Recording

        /// <summary>
        /// Command that starts recording to permanent disk storage.
        /// </summary>
        public ICommand StartRecordingCommand => _startRecordingCommand;

        public void StartRecording(bool silentUI = false)
        {
            // With silentUI the helper is handed the flag instead of showing a dialog. In both
            // cases no recording starts.
            if (!InProgress)
            {
                MessageDialog.ThrowOrShowError("Please wait", 
                    "Realtime process is not running yet." +
                    "\n\nPlease wait until processing starts before you start recording.",
                    silentUI);
                return;
            }

            if (IsRecording)
            {
                MessageDialog.ThrowOrShowError("Recording already started", 
                    "You've already started recording. " +
                    "\n\nPlease click STOP before starting new recording.", 
                    silentUI);
                return;
            }

            // The previous result is cleared first, so open and delete cannot act on an old
            // recording while a new one runs.
            LastRecordingResult = null;
            // The session's answer decides the state. If it returns false, IsRecording stays
            // false, the stopwatch is never started and LastRecordingResult stays null.
            IsRecording = _realtimeTarget.StartRecording(silentUI);
        }

        /// <summary>
        /// Command that ends recording to permanent disk storage.
        /// </summary>
        public ICommand StopRecordingCommand => _stopRecordingCommand;

        public void StopRecording(bool silentUI = false)
        {
            if (!IsRecording)
                return;
            
            // The session is stopped before IsRecording is cleared. If StopRecording throws,
            // IsRecording stays true, so the stop command remains available for another try.
            var result = _realtimeTarget.StopRecording(silentUI);
            // Clearing IsRecording resets the stopwatch and re-queries the normal commands. Only
            // after that is the result published.
            IsRecording = false;
            // Setting a non-null result enables the open and delete commands for this recording.
            LastRecordingResult = result;
        }

        /// <summary>
        /// The result from last recording. Gets set after
        /// recording finishes. It gets reset to null when a new 
        /// recording starts.
        /// </summary>
        public RecordingInfo LastRecordingResult
        {
            get => _lastRecordingResult;
            private set
            {
                // Dependent properties and commands are refreshed only when the reference actually
                // changes.
                if (SetPropertyValue(value, ref _lastRecordingResult, nameof(LastRecordingResult)))
                {
                    OnPropertiesChanged(new string[]
                    {
                        nameof(HasLastRecording),
                        nameof(LastRecordingProjectName),
                        nameof(LastRecordingProjectInfo),
                    });
                    SyncLastRecordingResultSecondaryCommands();
                }
            }
        }

        public bool HasLastRecording => LastRecordingResult != null;

        public string LastRecordingProjectName
        {
            get
            {
                if (!HasLastRecording)
                    return null;
                // Only the file name part of the project path is shown.
                return Path.GetFileName(LastRecordingResult.GetProjectFilePath());
            }
        }

        public string LastRecordingProjectInfo
        {
            get
            {
                // The duration is rebuilt from its total seconds and then formatted with the
                // culture-sensitive short "g" pattern.
                if (HasLastRecording)
                    return $"{LastRecordingResult.GetProjectFilePath()}\nDuration: {TimeSpan.FromSeconds(LastRecordingResult.Duration.TotalSeconds):g}\nSaved frames: {LastRecordingResult.GetFramesSaved()}";
                return null;
            }
        }

        /// <summary>
        /// Command causing the last recording to be opened in this instance.
        /// </summary>
        public ICommand OpenLastRecordingCommand => _openLastRecordingCommand;

        private void OpenLastRecording()
        {
            if (!HasLastRecording)
                return;
            // The delegate is copied to a local, so an unsubscribe between the null check and the
            // call cannot cause a null call. Without subscribers the command does nothing.
            var handler = OpenLastRecordingRequested;
            if (handler == null)
                return;
            handler(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Raised on <see cref="OpenLastRecordingCommand"/> so hosts can perform the actual
        /// open/load behavior without the view-model owning host-specific navigation.
        /// </summary>
        public event EventHandler OpenLastRecordingRequested;

        /// <summary>
        /// Command causing the last recording to be opened in a new application instance.
        /// </summary>
        public ICommand OpenLastRecordingInNewInstanceCommand => _openLastRecordingInNewInstanceCommand;

        private void OpenLastRecordingInNewInstance()
        {
            if (!HasLastRecording)
                return;
            Exception error = null;
            try
            {
                // Starts the executable of the running process with the project path quoted, so a
                // path containing spaces arrives as one argument.
                System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, "\"" + LastRecordingResult.GetProjectFilePath() + "\"");
            }
            catch (Exception exc)
            {
                // A failure is logged and shown to the user, but never rethrown.
                // LastRecordingResult is left unchanged.
                error = exc;
                _log.Warning(error, "Failed to OpenLastRecordingInNewInstance.");
                MessageDialog.ShowError("Failed", "Failed to open the capture in a new instance.");
            }
        }

        /// <summary>
        /// Command deleting the last recording.
        /// </summary>
        public ICommand DeleteLastRecordingCommand => _deleteLastRecordingCommand;

        private void DeleteLastRecording()
        {
            if (!HasLastRecording)
                return;
            // Nothing is deleted unless the user confirms.
            var res = MessageDialog.ConfirmYesNo("Note", "Are you sure you want to delete last recording?");
            if (!res)
                return;
            
            try
            {
                // Only the project file path is deleted. File.Delete does not throw when the file
                // is already missing.
                File.Delete(LastRecordingResult.GetProjectFilePath());
            }
            catch (Exception exc)
            {
                // A failed delete is only logged. The result is still cleared below, so the
                // recording can no longer be reached from this panel.
                _log.Information(exc, ResourceStrings4.GetString(-194610617) + LastRecordingResult.GetProjectFilePath() + ResourceStrings4.GetString(-194572725));
            }
                
            // Clearing the result disables all three last-recording commands.
            LastRecordingResult = null;
        }

        #endregion

        #endregion


        
        /// <summary>
        /// Number of seconds that elapsed since recording started.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get => _elapsedTime;
            set
            {
                // The update-delay check below runs even when the value did not change.
                SetPropertyValue(value, ref _elapsedTime, nameof(ElapsedTime));
                // Only update the latest elapsed time if more than the update delay elapsed since 
                // last one
                if ((_elapsedTime.TotalSeconds - _latestMinuteElapsedTime.TotalSeconds) > _UpdateDelay)
                    _latestMinuteElapsedTime = _elapsedTime;
                // The displayed duration is read from the stopwatch, not from ElapsedTime. Each
                // ElapsedTime set only serves as a tick that refreshes the text while recording.
                if (IsRecording)
                    OnPropertyChanged(nameof(RecordingDurationString));
            }
        }

        /// <summary>
        /// Gets the full path of the recording project the camera 
        /// is recording. Null if <see cref="IsRecording"/> is false.
        /// </summary>
        public string RecordingProjectPath
        {
            get
            {
                if (!IsRecording)
                    return null;
                // While recording, both the path and the name come from the session's current
                // project. The IsRecording setter raises their change notifications.
                return _realtimeTarget.Project.ProjectPath;
            }
        }

        /// <summary>
        /// Gets only the project name the system is currently recording to.
        /// </summary>
        public string RecordingProjectName
        {
            get
            {
                if (!IsRecording)
                    return null;
                return _realtimeTarget.Project.ProjectFileName;
            }
        }

        /// <summary>
        /// The current recording duration as a string (always h:mm:ss).
        /// </summary>
        public string RecordingDurationString
        {
            get
            {
                // The stopwatch is restarted when IsRecording turns true and reset when it turns
                // false, so outside recording this reads zero.
                var time = _recordingTimer.Elapsed;
                // The value is rounded to the nearest whole second, not truncated. For example,
                // 59.6 s shows as 0:01:00.
                time = TimeSpan.FromSeconds(Math.Round(time.TotalSeconds));
                // "h" is the hours component only (0 to 23) and days are dropped. For example, 25
                // hours shows as 1:00:00.
                return time.ToString(@"h\:mm\:ss");
            }
        }

        /// <summary>
        /// Gets or sets the frame rate of the tracking model in seconds per frame. 
        /// </summary>
        public double TrackingSecondsPerFrame
        {
            get => _trackingSecondsPerFrame;
            // Changing the stored seconds-per-frame also raises change notifications for every
            // derived text and the frames-per-second value.
            set => SetPropertyValue(value, ref _trackingSecondsPerFrame,
                nameof(TrackingSecondsPerFrame), 
                nameof(SecondsPerFrameString), nameof(TrackingFramesPerSecond), nameof(TrackingFramesPerSecondString));
        }

        /// <summary>
        /// Gets the frame rate of the tracking model in seconds per frame as string
        /// </summary>
        public string SecondsPerFrameString => 
            Formatter.ToFixedPointWithSignificantDigits(TrackingSecondsPerFrame, 2);

        /// <summary>
        /// Gets or sets the frame rate of the tracking model in frames per second.
        /// </summary>
        public double TrackingFramesPerSecond
        {
            // Zero means "no rate yet" and maps to zero instead of infinity. For example, 0.04 s
            // per frame gives 25 fps.
            get => _trackingSecondsPerFrame == 0 ? 0 : (1 / _trackingSecondsPerFrame);
            // Stores the inverse. For example, 25 fps is stored as 0.04 s per frame, and 0 fps is
            // stored as 0.
            set => TrackingSecondsPerFrame = value == 0 ? 0 : (1 / value);
        }

        /// <summary>
        /// Gets the frame rate of the tracking model in frames per second as string.
        /// </summary>
        public string TrackingFramesPerSecondString => FramesPerSecondToString(TrackingFramesPerSecond);

        /// <summary>
        /// Gets or sets the realtime depth sensor framerate in frames per second.
        /// </summary>
        public double CameraFramesPerSecond
        {
            get => _cameraFramesPerSecond;
            set => SetPropertyValue(value, ref _cameraFramesPerSecond, 
                nameof(CameraFramesPerSecond), nameof(CameraFramesPerSecondString));
        }

        /// <summary>
        /// Gets the realtime depth sensor framerate in frames per second as string.
        /// </summary>
        public string CameraFramesPerSecondString => FramesPerSecondToString(CameraFramesPerSecond);
        
        /// <summary>
        /// Gets or sets the network framerate in frames per second.
        /// </summary>
        public double NetworkFramesPerSecond
        {
            get => _networkFramesPerSecond;
            set => SetPropertyValue(value, ref _networkFramesPerSecond, 
                nameof(NetworkFramesPerSecond), nameof(NetworkFramesPerSecondString));
        }

        /// <summary>
        /// Gets the network framerate in frames per second as string.
        /// </summary>
        public string NetworkFramesPerSecondString => FramesPerSecondToString(NetworkFramesPerSecond);

        
        /// <summary>
        /// Set to true while the realtime processing is running. 
        /// This property is used to disable/enable <see cref="StartRecordingCommand"/> 
        /// and <see cref="DisconnectCommand"/>.
        /// </summary>
        public bool InProgress
        {
            get => _inProgress;
            private set => SetPropertyValue(value, ref _inProgress, nameof(InProgress));
        }

        /// <summary>
        /// Gets whether recording is in progress, started by clicking "start recording"
        /// button.
        /// </summary>
        public bool IsRecording
        {
            get => _isRecording;
            private set
            {
                // The stopwatch is touched only on a real change, so setting the same value again
                // does not restart the timing.
                if (SetPropertyValue(value, ref _isRecording, nameof(IsRecording)))
                {
                    // Stopwatch is used to compute the total recording duration
                    if (value)
                        _recordingTimer.Restart();
                    else
                        _recordingTimer.Reset();
                    // StepTitle and the recording path, name and duration all depend on
                    // IsRecording and are refreshed together.
                    OnPropertiesChanged(new string[]
                    {
                        nameof(StepTitle), nameof(RecordingDurationString),
                        nameof(RecordingProjectName), nameof(RecordingProjectPath)
                    });
                }
            }
        }

        public string StepTitle => _isRecording ? "Recording..." : ResourceStrings4.GetString(-194612218);

        private readonly DelegateCommand _disconnectCommand;
        private readonly DelegateCommand _startRecordingCommand;
        private readonly DelegateCommand _stopRecordingCommand;
        private readonly DelegateCommand _openLastRecordingCommand;
        private readonly DelegateCommand _openLastRecordingInNewInstanceCommand;
        private readonly DelegateCommand _deleteLastRecordingCommand;

        private RecordingInfo _lastRecordingResult;


        /// <summary>
        /// Updates can execute status of the commands.
        /// </summary>
        protected override void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only these two properties affect the normal commands' CanExecute. Other
            // notifications leave the commands alone.
            if (propertyName == nameof(InProgress) || propertyName == nameof(IsRecording))
                SyncNormalCommands();
        }
        private void SyncNormalCommands()
        {
            _disconnectCommand.InvalidateCanExecute();
            _startRecordingCommand.InvalidateCanExecute();
            _stopRecordingCommand.InvalidateCanExecute();
        }
        private void SyncLastRecordingResultSecondaryCommands()
        {
            _openLastRecordingCommand.InvalidateCanExecute();
            _openLastRecordingInNewInstanceCommand.InvalidateCanExecute();
            _deleteLastRecordingCommand.InvalidateCanExecute();
        }
        /// <summary>
        /// Converts framerate from frames per second to string.
        /// </summary>
        /// <param name="fps">Framerate in frames per second.</param>
        /// <returns>Formatted framerate.</returns>
        static string FramesPerSecondToString(double fps) =>
            Formatter.ToFixedPointWithSignificantDigits(fps, 2);
    }
}
