using System;
using System.ComponentModel;

using cytaRia;

namespace evveTix.CharacterAnimation
{
    /// <summary>
    /// A clip placed on a track with a begin time and duration. Frame numbers are derived from the
    /// track's time per frame. Every setter raises change notifications for all dependent
    /// properties so bindings stay in sync.
    /// </summary>
    public sealed class TimelineClip : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Roughly one frame at 30 frames per second. Used until a parent track supplies its own
        /// frame length.
        /// </summary>
        public static TimeSpan DefaultTimePerFrame = TimeSpanHelper.FromSecondsPrecise(0.03333333333333333);

        public TimelineClip() { }

        public TimelineClip(string description)
        {
            this.description = description;
        }

        #region TimelineClip properties

        public TimeSpan BeginTime
        {
            get { return beginTime; }
            set
            {
                if (value != beginTime)
                {
                    beginTime = value;
                    OnPropertyChanged("BeginTime");
                    OnPropertyChanged("EndTime");
                    OnPropertyChanged("BeginFrame");
                    OnPropertyChanged("EndFrame");
                    OnPropertyChanged("TooltipText");
                }
            }
        }

        public TimeSpan Duration
        {
            get { return duration; }
            set
            {
                if (value != duration)
                {
                    duration = value;
                    OnPropertyChanged("Duration");
                    OnPropertyChanged("EndTime");
                    OnPropertyChanged("FramesCount");
                    OnPropertyChanged("EndFrame");
                    OnPropertyChanged("TooltipText");
                }
            }
        }

        /// <summary>
        /// Sets both values and raises notifications once, so listeners never see a begin time
        /// paired with a stale duration mid-edit. If neither value changes, it does nothing.
        /// </summary>
        private void SetBeginTimeAndDuration(TimeSpan newBeginTime, TimeSpan newDuration)
        {
            if (newBeginTime == beginTime && newDuration == duration) return;
            beginTime = newBeginTime;
            duration = newDuration;
            OnPropertyChanged("BeginTime");
            OnPropertyChanged("Duration");
            OnPropertyChanged("EndTime");
            OnPropertyChanged("BeginFrame");
            OnPropertyChanged("FramesCount");
            OnPropertyChanged("EndFrame");
            OnPropertyChanged("TooltipText");
        }

        public TimeSpan EndTime
        {
            get { return BeginTime + Duration; }
        }

        public TimeSpan TimePerFrame
        {
            get { return timePerFrame; }
            // Only RefreshPropertiesFromParent sets this. The clip's frame grid therefore always
            // follows the parent track once it has one.
            private set
            {
                if (value != timePerFrame)
                {
                    timePerFrame = value;
                    OnPropertyChanged("TimePerFrame");
                    OnPropertyChanged("BeginFrame");
                    OnPropertyChanged("EndFrame");
                    OnPropertyChanged("FramesCount");
                    OnPropertyChanged("TooltipText");
                }
            }
        }

        public int BeginFrame
        {
            get { return TimeToFrame(BeginTime); }
        }

        public int EndFrame
        {
            get { return TimeToFrame(EndTime); }
        }

        /// <summary>
        /// Количество кадров, входящих в данный клип.
        /// </summary>
        public int FramesCount
        {
            // Both ends are counted inclusively. A clip from frame 3 to frame 5 has 3 frames, and
            // a zero-length clip still counts as 1.
            get { return EndFrame - BeginFrame + 1; }
        }

        /// <summary>
        /// Описание для клипа, появляется в виде надписи.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (value != description)
                {
                    description = value;
                    OnPropertyChanged("Description");
                    OnPropertyChanged("TooltipText");
                }
            }
        }

        /// <summary>
        /// Указывает направление передвижения от одного состояния к другому.
        /// Если значение равно null, значит клип не интерпретирует данное поле. 
        /// </summary>
        public Angle? MovementDirection
        {
            get { return movementDirection; }
            set
            {
                if (value != movementDirection)
                {
                    movementDirection = value;
                    OnPropertyChanged("MovementDirection");
                }
            }
        }

        /// <summary>
        /// Описывающий текст, который появляется, если навести курсор мыши на клип.
        /// </summary>
        public string TooltipText
        {
            get
            {
                TimeSpan ts;

                const string frameTooltipFormat =
                    "Frame {0}:{1} (Total frames: {2})\n" +
                    "--> {3:00}:{4:00}:{5:000}\n" +       // Начальный кадр
                    "--> {6:00}:{7:00}:{8:000}\n" +       // Конечный кадр
                    "--> {9:00}:{10:00}:{11:000}";        // Продолжительность

                // Minutes use Math.Floor of TotalMinutes rather than Minutes, so times past an
                // hour show as 75:00:000 instead of wrapping to 15.
                string numbers = string.Format(frameTooltipFormat,
                    BeginFrame,
                    EndFrame,
                    FramesCount,

                    Math.Floor((ts = BeginTime).TotalMinutes),
                    ts.Seconds,
                    ts.Milliseconds,

                    Math.Floor((ts = EndTime).TotalMinutes),
                    ts.Seconds,
                    ts.Milliseconds,

                    Math.Floor((ts = Duration).TotalMinutes),
                    ts.Seconds,
                    ts.Milliseconds);

                return string.IsNullOrEmpty(Description) ? numbers : Description + " - " + numbers;
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            DelegateHelper.RaiseEvent(this, PropertyChanged, propertyName);
        }

        #endregion

        #region Parent

        /// <summary>
        /// Родительская дорожка, где находится данный клип.
        /// </summary>
        public TimelineTrack Parent
        {
            get { return parent; }
            set
            {
                // Reassigning the same track is ignored, so no spurious notifications or
                // frame-length refresh happen.
                if (ReferenceEquals(value, parent)) return;
                parent = value;
                OnPropertyChanged("Parent");
                RefreshPropertiesFromParent();
            }
        }

        /// <summary>
        /// Вызывается TimelineTrack, чтобы заставить клип обновить свои свойства, определяемые через его дорожку.
        /// </summary>
        internal void RefreshPropertiesFromParent()
        {
            OnPropertyChanged("ParentDuration");
            // With no parent, the last frame length is kept rather than reset to the default.
            if (Parent != null) TimePerFrame = Parent.TimePerFrame;
        }

        /// <summary>
        /// Возвращает продолжительность родительской дорожки. Это свойство нужно, чтобы ClipControl мог проверить не выходит-ли клип за границы дорожки и 
        /// не давал такой конфигурации клипа появиться.
        /// </summary>
        public TimeSpan ParentDuration
        {
            // One second is a placeholder bound used when the clip has no track, so range checks
            // still have a finite limit.
            get { return Parent != null ? Parent.Duration : TimeSpan.FromSeconds(1); }
        }

        #endregion

        public event EventHandler<EventArgs> EditingStarted;
        public event EventHandler<EventArgs> EditingFinished;

        private TimeSpan beginTime;     // Время начала клипа относительно родительской дорожки
        private TimeSpan duration;      // Продолжительность
        private string description;
        private Angle? movementDirection;

        private TimelineTrack parent;   // Указатель на родительскую дорожку
        private TimeSpan timePerFrame = DefaultTimePerFrame;


        #region Callbacks

        public EventHandler CallbackForRightMoved;

        public EventHandler CallbackForLeftMoved;

        public Func<int> CallbackForCurrentFrame;

        public Func<TimelineClip, bool, TimeSpan, TimeSpan> CallbackForSnap;

        #endregion

        #region Clip editing functions

        /// <summary>
        /// Callbacks, movement direction and event subscriptions are not copied. Parent is assigned
        /// directly, and the clip is not inserted into the track's collection.
        /// </summary>
        public TimelineClip Clone()
        {
            TimelineClip p = new TimelineClip();
            p.BeginTime = BeginTime;
            p.Duration = Duration;
            p.Description = Description;
            // Parent is assigned after BeginTime and Duration, so the clone takes the track's
            // frame length only at this point.
            p.Parent = Parent;
            return p;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }


        public void StartEditing()
        {
            DelegateHelper.RaiseEvent(this, EditingStarted, EventArgs.Empty);
        }

        public void FinishEditing()
        {
            DelegateHelper.RaiseEvent(this, EditingFinished, EventArgs.Empty);
        }


        /// <summary>
        /// The right-edge callback fires only if rounding actually changed the end time. A drag
        /// that snaps back to the same frame stays silent.
        /// </summary>
        internal void EditAndNotifyAboutRightMoved(TimeSpan newBeginTime, TimeSpan newDuration)
        {
            TimeSpan curEndTime = EndTime;
            EditWithRoundingToFrames(newBeginTime, newDuration);
            if (null != CallbackForRightMoved && (EndTime != curEndTime)) CallbackForRightMoved(this, EventArgs.Empty);
        }
        internal void EditAndNotifyAboutLeftMoved(TimeSpan newBeginTime, TimeSpan newDuration)
        {
            TimeSpan curBeginTime = BeginTime;
            EditWithRoundingToFrames(newBeginTime, newDuration);
            if (null != CallbackForLeftMoved && (BeginTime != curBeginTime)) CallbackForLeftMoved(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each end is rounded down to a whole frame on its own, so duration stays a whole number
        /// of frames. For example, with 10-tick frames, a begin of 25 and a duration of 12 give a
        /// begin of 20, an end of 30 and a duration of 10.
        /// </summary>
        private void EditWithRoundingToFrames(TimeSpan newBeginTime, TimeSpan newDuration)
        {
            TimeSpan newBeginTimeRounded = FrameToTime(TimeToFrame(newBeginTime));
            TimeSpan newEndTimeRounded = FrameToTime(TimeToFrame(newBeginTime + newDuration));
            TimeSpan newDurationRounded = newEndTimeRounded - newBeginTimeRounded;

            SetBeginTimeAndDuration(newBeginTimeRounded, newDurationRounded);
        }

        /// <summary>
        /// Without a snap handler the time comes back unchanged.
        /// </summary>
        public TimeSpan OnSnap(bool isFrontEdge, TimeSpan t)
        {
            if (null != CallbackForSnap)
                return CallbackForSnap(this, isFrontEdge, t);
            else
                return t;
        }

        #endregion

        public void SetBeginFrame(int frame)
        {
            // beginFrame может принимать любые значения (он просто определяет положение начала клипа на дорожке), 
            // однако внутреннее отображение клипа работает только с диапазоном beginFrame с [0 ... <конца дорожки>]
            // (это происходит потому, что дорожки имеют определеннеую длину)
            TimeSpan beginTime = FrameToTime(frame);
            // The begin is clamped to the range from zero to the track duration. A null parent
            // gives no upper bound.
            if (beginTime < TimeSpan.Zero) beginTime = TimeSpan.Zero; // end points
            else if (Parent != null && Parent.Duration < beginTime) beginTime = Parent.Duration; //end points

            TimeSpan duration = Duration;
            // Moving the begin before the current end keeps the end fixed and resizes the clip.
            // Otherwise the clip is moved past its old end, and its duration is cut so it does not
            // run past the track end.
            if (beginTime < EndTime)
                duration = EndTime - beginTime; // change begin time
            else if (Parent != null && Parent.Duration < beginTime + duration) duration = Parent.Duration - beginTime; // push right when move

            SetBeginTimeAndDuration(beginTime, duration);
        }

        public void SetEndFrame(int frame)
        {
            TimeSpan endTime = FrameToTime(frame);
            if (endTime < TimeSpan.Zero) endTime = TimeSpan.Zero; // end points
            else if (Parent != null && Parent.Duration < endTime) endTime = Parent.Duration; // end points

            TimeSpan duration = Duration;
            // The end is moved while the begin stays fixed. If the new end is at or before the
            // begin, the duration is capped at endTime so the begin never goes below zero.
            if (endTime > BeginTime)
                duration = endTime - BeginTime; // change length
            else if (duration > endTime)
                duration = endTime;            // shrink to zero

            SetBeginTimeAndDuration(endTime - duration, duration); // there is no scenario where beginTime would be pushed to the left
        }

        /// <summary>
        /// Integer division truncates toward zero, so negative times round up toward frame 0. A
        /// zero frame length would throw DivideByZeroException.
        /// </summary>
        private int TimeToFrame(TimeSpan time)
        {
            return (int)(time.Ticks / this.timePerFrame.Ticks);
        }

        private TimeSpan FrameToTime(int frame)
        {
            // No overflow check is made, so extreme frame numbers wrap silently in long
            // arithmetic.
            return TimeSpan.FromTicks(TimePerFrame.Ticks * frame);
        }

        /// <summary>
        /// Whether the frame lies in the clip, both ends included.
        /// </summary>
        public bool Contains(int frame)
        {
            return BeginFrame <= frame && frame <= EndFrame;
        }
    }
}
