namespace zensaNix.ProcessingProgressBar
{
    using System;
    using System.Reflection;
    using cytaRia;

    [Obfuscation(Feature = "all", ApplyToMembers = true)]
    public sealed class ProcessingProgressBarViewModel : ViewModelBase
    {
        #region Private fields

        /// <summary>
        /// Remaining time or null if unknown yet (e.g. first frames)
        /// </summary>
        private TimeSpan? remainingTime;

        /// <summary>
        /// Time passed since beginning of video
        /// </summary>
        private TimeSpan elapsedTime;

        /// <summary>
        /// Elapsed time at which ProgressUpdate was last raised; Show resets it to zero so a new
        /// run starts throttling afresh.
        /// </summary>
        private TimeSpan lastProgressUpdate;
        /// <summary>
        /// Minimum gap in seconds between ProgressUpdate events, e.g. elapsed 2.5 s after a raise
        /// at 1.2 s passes because 1.3 &gt; 1.0.
        /// </summary>
        private double ON_PROGRESS_UPDATE_FREQUENCY = 1.0;

        /// <summary>
        /// Average seconds per frame for current analysis
        /// </summary>
        private double secondsPerFrame;

        /// <summary>
        /// Whether the progress bar should be visible
        /// </summary>
        private bool isInProgress;

        /// <summary>
        /// Value between 0 (start) and 1 (end)
        /// </summary>
        private double progress;

        private bool hasTimePerFrame;

        private string stepTitle;

        #endregion Private fields

        #region Public events

        /// <summary>
        /// Raised from the ElapsedTime setter at most about once per ON_PROGRESS_UPDATE_FREQUENCY
        /// seconds of elapsed time, not on every change.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressUpdate;

        #endregion Public events

        #region Public properties

        /// <summary>
        /// Remaining time or null if unknown yet (e.g. first frames)
        /// </summary>
        public TimeSpan? RemainingTime
        {
            get { return remainingTime; }
            set { SetPropertyValue(value, ref remainingTime, nameof(RemainingTime)); }
        }

        /// <summary>
        /// Time passed since beginning of video
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get { return elapsedTime; }
            set
            {
                SetPropertyValue(value, ref elapsedTime, nameof(ElapsedTime));

                // Since the timer is called relatively often, check periodically when time updated
                if (elapsedTime.TotalSeconds - lastProgressUpdate.TotalSeconds > ON_PROGRESS_UPDATE_FREQUENCY)
                {
                    // Stored before raising so a handler that sets ElapsedTime again does not
                    // raise a second event for the same interval.
                    lastProgressUpdate = elapsedTime;

                    // add a progress update for our progress interface
                    ProgressEventArgs args = new ProgressEventArgs()
                    {
                        RemainingTime = RemainingTime.HasValue ? RemainingTime.Value.TotalSeconds : (double?)null,
                        ElapsedTime = ElapsedTime.TotalSeconds,
                        Progress = Progress,
                        FramesPerSecond = FramesPerSecond
                    };
                    // The arguments are a snapshot of the values at this moment, so Progress or
                    // RemainingTime set after ElapsedTime in the same update arrive with the next
                    // event.
                    DelegateHelper.RaiseEvent(this, ProgressUpdate, args);
                }
            }
        }

        /// <summary>
        /// Average seconds per frame for current analysis
        /// </summary>
        public double SecondsPerFrame
        {
            get { return secondsPerFrame; }
            set
            {
                // Dependent strings and frame rate are only announced when the value actually
                // changed.
                if (SetPropertyValue(value, ref secondsPerFrame, nameof(SecondsPerFrame)))
                    OnPropertiesChanged(nameof(SecondsPerFrameString), nameof(FramesPerSecond), nameof(FramesPerSecondString));
            }
        }

        public string SecondsPerFrameString => Formatter.ToFixedPointWithSignificantDigits(SecondsPerFrame, 2);

        public double FramesPerSecond
        {
            // Zero seconds per frame means no measurement yet and reads as 0 frames per second
            // rather than infinity; e.g. 0.04 s per frame gives 25 fps.
            get { return secondsPerFrame != 0.0 ? 1.0 / secondsPerFrame : 0; }
            // Setting 0 fps stores 0 seconds per frame, keeping the zero-means-unknown rule in
            // both directions.
            set { SecondsPerFrame = value == 0.0 ? 0.0 : (1.0 / value); }
        }

        public string FramesPerSecondString => Formatter.ToFixedPointWithSignificantDigits(FramesPerSecond, 2);

        /// <summary>
        /// Whether the progress bar should be visible
        /// </summary>
        public bool InProgress
        {
            get { return isInProgress; }
            private set { SetPropertyValue(value, ref isInProgress, nameof(InProgress)); }
        }

        /// <summary>
        /// Value between 0 (start) and 1 (end)
        /// </summary>
        public double Progress
        {
            get { return progress; }
            set { SetPropertyValue(value, ref progress, nameof(Progress)); }
        }

        /// <summary>
        /// i.e. whether textbox with frames-per-second should be shown
        /// </summary> 
        public bool HasTimePerFrame
        {
            get { return hasTimePerFrame; }
            set { SetPropertyValue(value, ref hasTimePerFrame, nameof(HasTimePerFrame)); }
        }

        /// <summary>
        /// i.e. whether textbox with step title should be shown
        /// </summary>
        public bool HasStepTitle => !string.IsNullOrEmpty(StepTitle);

        /// <summary>
        /// Setting this also announces HasStepTitle, which is derived from it.
        /// </summary>
        public string StepTitle
        {
            get { return stepTitle; }
            set
            {
                if (SetPropertyValue(value, ref stepTitle, nameof(StepTitle)))
                    OnPropertyChanged(nameof(HasStepTitle));
            }
        }

        #endregion Public properties

        #region Constructors

        public ProcessingProgressBarViewModel()
        {
            // See comments in RemainingTime.
            RemainingTime = null;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Resets every value of a previous run before InProgress turns true, so the bar never
        /// shows stale time, speed or progress.
        /// </summary>
        public void Show(bool hasTimePerFrame = true, string stepTitle = "")
        {
            HasTimePerFrame = hasTimePerFrame;
            StepTitle = stepTitle;
            SecondsPerFrame = 0.0;
            RemainingTime = null;
            // Zero elapsed time never passes the throttle check, so no ProgressUpdate is raised by
            // this reset.
            ElapsedTime = TimeSpan.Zero;
            Progress = 0.0;
            InProgress = true;
            lastProgressUpdate = TimeSpan.Zero;
        }

        /// <summary>
        /// Passing false keeps the last speed and its textbox visible after the bar is hidden;
        /// Progress and StepTitle are left as they are.
        /// </summary>
        public void Hide(bool hideTimePerFrame = true)
        {
            InProgress = false;
            RemainingTime = null;
            ElapsedTime = TimeSpan.Zero;

            if (hideTimePerFrame)
            {
                SecondsPerFrame = 0.0;
                HasTimePerFrame = false;
            }
        }

        #endregion Public methods

        // wrapper class for custom event arguments
        public class ProgressEventArgs : EventArgs
        {
            /// <summary>
            /// Seconds, or null while the remaining time is still unknown.
            /// </summary>
            public double? RemainingTime;
            public double ElapsedTime;
            public double Progress;
            public double FramesPerSecond;
        }
    }
}
