using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace evveTix.CharacterAnimation
{
    /// <summary>
    /// Объединение клипов анимации в одну дорожку.
    /// Таким образом, отдельные клипы включают измерения 2D (начало и конец во времени) тогда как дорожка включает 3-е измерение (слои).
    /// Теоретически, на первом слое могут быть начало и конец состояния в точке 5с; а второй слой может вызывать состояние "прицел оружия снайпера" в интересующих промежутках.
    /// Дорожки не могут пересекаться, поэтому все клипы на одной дорожке будут отдельными блоками (хотя некоторые из них могут находится в одинаковое время; в таком случае они будут "рядом").
    /// </summary>
    public class TimelineTrack : ObservableCollection<TimelineClip>
    {
        #region TimelineTrack properties

        /// <summary>
        /// Setting a new frame length recomputes the frame count and pushes the new frame length to
        /// every clip. Notifications are raised even when the value is unchanged.
        /// </summary>
        public TimeSpan TimePerFrame
        {
            get
            {
                return timePerFrame;
            }
            set
            {
                timePerFrame = value;
                framesCount = ToFramesCount();
                OnPropertyChanged(new PropertyChangedEventArgs("TimePerFrame"));
                OnPropertyChanged(new PropertyChangedEventArgs("FramesCount"));
                RefreshItemsProperties();
            }
        }

        /// <summary>
        /// A new duration recomputes the frame count and makes every clip re-raise ParentDuration.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
                framesCount = ToFramesCount();
                OnPropertyChanged(new PropertyChangedEventArgs("Duration"));
                OnPropertyChanged(new PropertyChangedEventArgs("FramesCount"));
                RefreshItemsProperties();
            }
        }

        public int FramesCount
        {
            get { return framesCount; }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        #endregion

        /// <summary>
        /// Получает клип, активный в данный момент.
        /// </summary>
        public TimelineClip GetAt (int frameIndex)
        {
            // This assumes clips are ordered by begin frame. The first clip that starts at or
            // before the index is examined, and if it has already ended, later clips are still
            // checked. When two clips cover the frame, the earlier one in the collection wins.
            TimelineClip result = null;
            foreach (TimelineClip item in this)
            {
                if (item.BeginFrame > frameIndex) continue;
                result = item;
                if (frameIndex <= result.EndFrame) return result;
            }
            return null;
        }

        public TimelineClip GetAt(TimeSpan moment)
        {
            TimelineClip result = null;
            foreach (TimelineClip item in this)
            {
                if (item.BeginTime > moment) continue;
                result = item;
                if (moment <= result.EndTime) return result;
            }
            return null;
        }

        //-----------------------------------------------------------------------------------------------------------
        protected TimeSpan duration;            // Продолжительность дорожки
        protected int framesCount;              // Количество кадров, входящих в данную дорожку.
        protected TimeSpan timePerFrame = TimelineClip.DefaultTimePerFrame;        // Продолжительность кадра для данной дорожки.
        protected string name;                  // Имя дорожки.

        
        public TimelineTrack() { }

        


        public TimelineTrack(TimeSpan duration)
        {
            this.duration = duration;
            this.framesCount = ToFramesCount();
        }

        /// <summary>
        /// The count is truncated, so a partial trailing frame is not counted.
        /// </summary>
        private int ToFramesCount()
        {
            return (int)(this.duration.Ticks / this.timePerFrame.Ticks);
        }

        #region Callback for TimelineClip

        public Action CallbackForEnteringToFixedFrame;

        public Action CallbackForLeavingFromFixedFrame;

        public EventHandler CallbackForLeftMoved;

        public EventHandler CallbackForRightMoved;

        public Func<int> CallbackForCurrentFrame;

        public Func<TimelineClip, bool, TimeSpan, TimeSpan> CallbackForSnap;

        #endregion

        #region ObservableCollection implementation

        /// <summary>
        /// Parent and callbacks are set before the base insert, so CollectionChanged listeners
        /// already see a fully wired clip.
        /// </summary>
        protected override void InsertItem(int index, TimelineClip item)
        {
            SetPropertiesForNewChildItem(item);
            base.InsertItem(index, item);
        }

        private void SetPropertiesForNewChildItem(TimelineClip item)
        {
            item.Parent = this;
            // The handler is removed before it is added, so a clip inserted twice or moved between
            // slots is never subscribed twice.
            item.EditingStarted -= OnItemEditingStarted;
            item.EditingStarted += OnItemEditingStarted;
            item.EditingFinished -= OnItemEditingFinished;
            item.EditingFinished += OnItemEditingFinished;


            // Задаем функции обратного вызова каждому клипу, если они еще не определены
            if (null == item.CallbackForCurrentFrame) item.CallbackForCurrentFrame = GetCurrentFrame;
            // Only empty callback slots are filled, so handlers a caller set on the clip keep
            // priority.
            if (null == item.CallbackForLeftMoved) item.CallbackForLeftMoved = OnLeftMoved;
            if (null == item.CallbackForRightMoved) item.CallbackForRightMoved = OnRightMoved;
            if (null == item.CallbackForSnap) item.CallbackForSnap = OnSnap;
            
        }

        private void ClearPropertiesForRemovedChildItem(TimelineClip item)
        {
            item.Parent = null;
            item.EditingStarted -= OnItemEditingStarted;
            item.EditingFinished -= OnItemEditingFinished;


            // Очищаем функции обратного вызова для данного клипа
            if (item.CallbackForCurrentFrame == GetCurrentFrame) item.CallbackForCurrentFrame = null;
            if (item.CallbackForLeftMoved == OnLeftMoved) item.CallbackForLeftMoved = null;
            if (item.CallbackForRightMoved == OnRightMoved) item.CallbackForRightMoved = null;
            if (item.CallbackForSnap == OnSnap) item.CallbackForSnap = null;
        }

        private void RefreshItemsProperties()
        {
            foreach (TimelineClip item in this) item.RefreshPropertiesFromParent();
        }

        protected override void RemoveItem(int index)
        {
            ClearPropertiesForRemovedChildItem(this[index]);
            base.RemoveItem(index);
        }

        /// <summary>
        /// The old clip is unwired before the new one is wired, so replacing a clip with itself
        /// leaves it attached.
        /// </summary>
        protected override void SetItem(int index, TimelineClip item)
        {
            ClearPropertiesForRemovedChildItem(this[index]);
            SetPropertiesForNewChildItem(item);
            base.SetItem(index, item);
        }

        #endregion

        #region Callbacks for TimelineClip events

        private void OnItemEditingStarted(object sender, EventArgs args)
        {
            if (CallbackForEnteringToFixedFrame != null) CallbackForEnteringToFixedFrame();
        }

        private void OnItemEditingFinished(object sender, EventArgs args)
        {
            if (CallbackForLeavingFromFixedFrame != null) CallbackForLeavingFromFixedFrame();
        }

        private void OnLeftMoved(object sender, EventArgs e)
        {
            if (CallbackForLeftMoved != null) CallbackForLeftMoved(sender, e);
        }

        private void OnRightMoved(object sender, EventArgs e)
        {
            if (CallbackForRightMoved != null) CallbackForRightMoved(sender, e);
        }


        private int GetCurrentFrame()
        {
            // -1 means no current frame is available.
            return CallbackForCurrentFrame != null ? CallbackForCurrentFrame() : -1;
        }

        private TimeSpan OnSnap(TimelineClip sender, bool isFrontEdge, TimeSpan t)
        {
            if (CallbackForSnap != null) return CallbackForSnap(sender, isFrontEdge, t);
            else return t;
        }

        #endregion
    }
}
