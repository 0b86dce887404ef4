/*
 * Plays a list of pose frames at a fixed frame time by ticking a multimedia timer and stepping the
 * current frame on the thread that created the player. Each timer tick is marshalled through the
 * captured dispatcher into the overridden RaiseCompleted, which moves one frame forward or
 * backward. SetClip chooses the range and the direction and starts the timer, Pause stops it, and
 * SeekTo jumps to a clamped frame. With a clip set, playback loops inside it; without one it stops
 * at the last frame, or at the first when reversed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using cytaRia;

using evveTix.CharacterAnimation;

public sealed class AnimationPlayer : AnimationPlayerBase
    {
        protected IReadOnlyList<PoseStore> frames;

        private Dispatcher dispatcher;

        private MultimediaTimer timer;

        private bool reverse;

        private TimelineClip clip;

        public AnimationPlayer()
        {
            // Captured so that timer ticks, which arrive off this thread, step frames on the
            // creating thread.
            dispatcher = Dispatcher.CurrentDispatcher;
            frames = new List<PoseStore>();
            // One thirtieth of a second; the timer interval below truncates it to 33 ms.
            TimePerFrame = TimeSpanHelper.FromSecondsPrecise(0.03333333333333333);
            FramesCount = frames.Count;
            timer = new MultimediaTimer();
            timer.SetInterval((int)TimePerFrame.TotalMilliseconds);
            timer.AddTickedHandler(delegate
            {
                // Calls the override below, so each tick advances a frame rather than running only
                // the base notification.
                dispatcher.Invoke(new Action(this.RaiseCompleted));
            });
        }

        public IReadOnlyList<PoseStore> Frames => frames;

        protected override void RaiseCompleted()
        {
            if (reverse)
            {
                AdvanceBackward();
            }
            else
            {
                AdvanceForward();
            }
        }

        private void AdvanceForward()
        {
            // Looping clip: at or past EndFrame, playback jumps back to BeginFrame, so Begin 10
            // and End 20 play 19, 20, 10, 11.
            if (clip != null && CurrentFrame >= clip.EndFrame)
            {
                CurrentFrame = clip.BeginFrame;
            }
            else if (clip == null && CurrentFrame >= FramesCount - 1)
            {
                Pause();
            }
            else
            {
                CurrentFrame++;
            }
        }

        private void AdvanceBackward()
        {
            if (clip != null && CurrentFrame <= clip.BeginFrame)
            {
                CurrentFrame = clip.EndFrame;
            }
            else if (clip == null && CurrentFrame <= 0)
            {
                Pause();
            }
            else
            {
                CurrentFrame--;
            }
        }

        public void SetFrames(IReadOnlyList<PoseStore> newFrames, TimeSpan timePerFrame)
        {
            frames = newFrames;
            FramesCount = frames.Count;
            TimePerFrame = timePerFrame;
        }

        public void SetTiming(TimeSpan duration, TimeSpan timePerFrame)
        {
            // Truncating division: a duration of 1 s over 333,333 ticks per frame gives 30 frames.
            int count = (int)(duration.Ticks / timePerFrame.Ticks);
            // Only a growing frame count with an unchanged frame time is accepted; anything else
            // throws.
            if (FramesCount > count)
            {
                throw new NotImplementedException();
            }
            if (!(TimePerFrame == timePerFrame))
            {
                throw new NotImplementedException();
            }
            FramesCount = count;
            TimePerFrame = timePerFrame;
        }

        public override void SeekTo(int frame)
        {
            // Clamps into 0..FramesCount-1, so with 5 frames, seeking to 9 lands on 4 and seeking
            // to -3 lands on 0.
            if (FramesCount > 0)
            {
                if (frame < 0)
                {
                    currentFrame = 0;
                }
                else if (frame >= FramesCount)
                {
                    currentFrame = FramesCount - 1;
                }
                else
                {
                    currentFrame = frame;
                }

                RaisePropertyChanged(ResourceStrings4.GetString(-194637849));
                // Base version, so seeking notifies listeners without stepping a frame as the
                // override would.
                base.RaiseCompleted();
            }
            else
            {
                // With no frames the position resets without any notification.
                currentFrame = 0;
            }
        }

        public override bool IsPlaying => timer.IsRunning();

        public override void SetClip(TimelineClip playClip, bool playReverse = false)
        {
            clip = playClip;
            reverse = playReverse;
            // Reapplied here so that a frame time passed to SetFrames takes effect when playback
            // starts.
            timer.SetInterval((int)TimePerFrame.TotalMilliseconds);
            timer.Start();
            RaisePropertyChanged(ResourceStrings4.GetString(-194638326));
        }

        public override void Pause()
        {
            timer.Stop();
            RaisePropertyChanged(ResourceStrings4.GetString(-194638326));
        }
    }
