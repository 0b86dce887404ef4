/*
 * Plays a frame sequence in real time. Each frame goes to a set of record sinks and, when the
 * sequence has a sound track, its samples are decoded to an audio stream. SoundPlayer owns a
 * FrameCache that every frame request passes through. Play, Pause and Stop replace a PlaybackClock
 * whose background thread raises ticks, and MoveTo turns each tick into a frame dispatch. An
 * optional seek offset makes an AsyncSeeker thread dispatch the frame a fixed distance from the
 * current one ahead of time. Frame read errors stop playback and set the IOError state, and
 * position, state and stop listeners sit in delegate fields updated without locks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using cytaRia;

/// <summary>
/// Dispose must be called so the clock thread is joined and the seeker thread is told to end.
/// </summary>
public sealed class SoundPlayer : IDisposable
{
    private readonly FrameCache frameCache;
    private readonly ISegmentFactory segmentFactory;
    private readonly SoundSourceSelector soundSource;
    private readonly ReadOnlyCollection<IRecordSource> records;
    /// <summary>
    /// Frames per second, taken from the track's offset value; every time conversion in the player
    /// divides or multiplies frame numbers by it.
    /// </summary>
    private readonly double frameRate;
    /// <summary>
    /// Mirrored into each FrameSource sink by SetPaused; volatile because it is read without a
    /// lock.
    /// </summary>
    private volatile bool paused;
    private bool muteSound;
    /// <summary>
    /// Distance in frames from the current frame to the frame the seeker dispatches ahead of time;
    /// zero means no seek offset. Read and written under offsetLock.
    /// </summary>
    protected int pendingOffset;
    /// <summary>
    /// Created on the first SetSeekOffset and kept until Dispose.
    /// </summary>
    private AsyncSeeker seeker;
    private EventHandler positionChanged;
    /// <summary>
    /// Written by SetState, which can run on the clock thread's asynchronous stop or
    /// DispatchFrame's error path, so it is volatile.
    /// </summary>
    private volatile ellaZa.Player.PlayerState state;
    private EventHandler stateChanged;
    private EventHandler stopped;
    private IOException lastError;
    /// <summary>
    /// The running clock, or null while stopped; only replaced or cleared under clockLock.
    /// </summary>
    private PlaybackClock clock;
    /// <summary>
    /// Copied into each new PlaybackClock, where it decides whether late ticks skip frames and how
    /// Position is measured.
    /// </summary>
    private volatile bool looping = true;
    private double soundVolume = 1.0;
    /// <summary>
    /// -1 means no frame is current; SetFrame writes it so the next MoveTo is never skipped as a
    /// repeat.
    /// </summary>
    private volatile int currentFrame = -1;
    /// <summary>
    /// MoveTo takes offsetLock before frameLock; any new code taking both must keep that order.
    /// </summary>
    private readonly object frameLock = new object();
    protected int seekTarget = -1;
    private readonly object offsetLock = new object();
    /// <summary>
    /// Serialises Play, Pause, Stop, UpdateVolume and the Position getter over the clock field; the
    /// same thread re-enters it, as Play does through Stop and StartClock.
    /// </summary>
    private readonly object clockLock = new object();

    private static readonly TraceWriter Log = new TraceWriter(typeof(SoundPlayer));

    /// <summary>
    /// Builds the cache and sinks, probes the sound track, then dispatches frame 0. SetFrame at the
    /// end reads frameCache and the records, so both must be assigned before it.
    /// </summary>
    public SoundPlayer(IFrameSequence sequence, ModelLoader loader, ISegmentFactory segmentFactory = null, bool includeHidden = false)
    {
        // An empty sequence throws; later code, such as the dispatch of frame 0 and the Duration
        // formula, assumes at least one frame.
        if (sequence.GetFrameCount() == 0)
        {
            throw new InvalidOperationException(ResourceStrings4.GetString(-194704196));
        }

        frameCache = new FrameCache(sequence, GetCacheCapacity(sequence));
        frameRate = sequence.GetTrack().GetOffset();
        records = CreateRecords(sequence, loader, includeHidden);

        if (segmentFactory != null)
        {
            soundSource = SoundSourceSelector.Find(sequence);

            if (soundSource != null)
            {
                // Creates and immediately disposes one buffer in the track's format as a probe; if
                // that throws, a warning is logged and sound is disabled instead of construction
                // failing.
                try
                {
                    segmentFactory.CreateBuffer(soundSource.GetFormat().GetDroppedFrames(), soundSource.GetFormat().GetErrorCount(), soundSource.GetFormat().GetTotalFrames()).Dispose();
                }
                catch (Exception e)
                {
                    Log.Warning(e, ResourceStrings4.GetString(-194704133));
                    soundSource = null;
                }
            }

            // segmentFactory stays null unless a usable sound source survived the probe, which is
            // why IsSoundAvailable checks both fields.
            this.segmentFactory = (soundSource == null) ? null : segmentFactory;
        }
        SetFrame(0);
    }

    /// <summary>
    /// Calculates a reasonable value for the read ahead limit.
    /// </summary>
    private static int GetCacheCapacity(IFrameSequence sequence)
    {
        // About three seconds of frames, capped at the sequence length: at 25 frames per second it
        // is ceil(75) = 75, but a 40 frame sequence gets 40.
        return Math.Min(sequence.GetFrameCount(), (int)Math.Ceiling(3.0 * sequence.GetTrack().GetOffset()));
    }

    private ReadOnlyCollection<IRecordSource> CreateRecords(IFrameSequence sequence, ModelLoader loader, bool includeHidden)
    {
        // Flattens the sinks of all packages; package i is paired with group i by position, so the
        // track's keyframes and the group list must line up.
        List<IRecordSource> result =
            sequence.GetTrack().GetKeyframes()
                .SelectMany((package, index) =>
                    CreatePackageRecords(loader, index, package, sequence.GetGroup().GetGroups().ElementAt(index), includeHidden))
                .ToList();

        // Each sink is subscribed so that a change to it re-sends the current frame to that sink
        // alone, through OnRecordChanged.
        result.ForEach(record => record.AddChangedHandler(OnRecordChanged));
        return result.AsReadOnly();
    }

    private static IEnumerable<IRecordSource> CreatePackageRecords(ModelLoader loader, int packageIndex, ISkeletonPackage package, IGroupNode group, bool includeHidden)
    {
        // Streams whose version the loader does not support give null and are filtered out, but
        // the index passed to Create stays the stream's position in the package, so sink indices
        // can have gaps.
        return package.GetStreams()
            .Select((reader, index) => loader.IsSupported(reader.GetVersion())
                ? loader.Create(packageIndex, index, reader, group.GetChildren().ElementAt(index), includeHidden)
                : null)
            .Where(record => record != null);
    }

    /// <summary>
    /// Disposes and stops playing the sound.
    /// </summary>
    public void Dispose()
    {
        // Stop runs first so the clock thread is joined before the seeker thread is asked to end.
        Stop();

        if (seeker != null)
        {
            seeker.Dispose();
        }
    }

    public ReadOnlyCollection<IRecordSource> GetSinks()
    {
        return records;
    }

    /// <summary>
    /// Gets total number of frames in the file.
    /// </summary>
    public int GetFrameCount()
    {
        return frameCache.GetFrameCount();
    }

    /// <summary>
    /// Gets the frame rate of the file.
    /// </summary>
    public double GetFrameRate()
    {
        return frameRate;
    }

    /// <summary>
    /// Gets the full duration of the file in time.
    /// </summary>
    public TimeSpan Duration
    {
        // The last frame starts at the duration, hence count - 1: 101 frames at 25 per second give
        // 4 seconds.
        get { return TimeSpanHelper.FromSecondsPrecise((GetFrameCount() - 1) / GetFrameRate()); }
    }

    /// <summary>
    /// Advertises whether the audio track is actually available (read).
    /// </summary>
    public bool IsSoundAvailable
    {
        get { return segmentFactory != null && soundSource != null; }
    }

    public bool IsPaused()
    {
        return paused;
    }

    public void SetPaused(bool value)
    {
        // Nothing happens when the value is unchanged. Otherwise the work runs inside the cache's
        // access to the current frame, so the sinks' stopped flag, the paused field and the
        // redisplay all happen while that frame is held.
        if (value != paused)
        {
            frameCache.Get(GetCurrentFrame(), frame =>
            {
                // Only FrameSource sinks take the stopped flag; every sink, FrameSource or not,
                // then receives the frame again through DispatchFrame.
                foreach (FrameSource source in GetSinks().OfType<FrameSource>())
                {
                    source.SetIsStopped(value);
                }
                paused = value;
                DispatchFrame(frame);
            });
        }
    }

    public bool IsLooping()
    {
        return looping;
    }

    public void SetLooping(bool value)
    {
        // The clock copies the looping flag when it is created, so a running playback is restarted
        // in its current direction to pick up the new value; when paused only the field changes.
        if (value != looping)
        {
            looping = value;
            switch (GetState())
            {
                case ellaZa.Player.PlayerState.PlayingForward:
                    Play();
                    break;
                case ellaZa.Player.PlayerState.PlayingBackward:
                    Pause();
                    break;
            }
        }
    }

    /// <summary>
    /// Gets or sets the player's sound volume.
    /// </summary>
    public double SoundVolume
    {
        get { return soundVolume; }
        set
        {
            soundVolume = value;
            // Pushes the new level into the running clock, if any; a later clock takes it from
            // StartClock.
            UpdateVolume();
        }
    }

    public bool MuteSound
    {
        get { return muteSound; }
        set
        {
            muteSound = value;
            // Muting sends 0 to the clock but keeps soundVolume, so unmuting restores the previous
            // level.
            UpdateVolume();
        }
    }

    /// <summary>
    /// Gets the current frame number.
    /// </summary>
    public int GetCurrentFrame()
    {
        return currentFrame;
    }

    public void SetFrame(int frame)
    {
        // Clearing currentFrame makes MoveTo treat the frame as new even when it equals the
        // current one, so the frame is always dispatched again.
        currentFrame = -1;
        MoveTo(frame);
    }

    public void SetSeekOffset(int offset)
    {
        // The seeker is created under offsetLock before the offset, so MoveTo never sees an
        // offset without a seeker.
        lock (offsetLock)
        {
            if (seeker == null)
            {
                // The seeker thread is started lazily on the first offset and lives until Dispose.
                seeker = new AsyncSeeker(OnSeek);
            }
            pendingOffset = offset;
        }

        seekTarget = -1;
    }

    public void ClearSeekOffset()
    {
        // Zeroing the offset and cancelling the seeker under offsetLock makes the next MoveTo read
        // frames directly instead of waiting on the seeker.
        lock (offsetLock)
        {
            pendingOffset = 0;
            if (seeker != null)
            {
                seeker.Cancel();
            }
        }
        // Re-sends the actual current frame, replacing whatever the seeker last dispatched at the
        // offset.
        RequestFrame(GetCurrentFrame());
    }

    /// <summary>
    /// Wakes the seeker to dispatch its pending target; with no offset set nothing is queued and
    /// the call returns.
    /// </summary>
    public void RequestSeek()
    {
        lock (offsetLock)
        {
            if (pendingOffset == 0)
            {
                return;
            }
        }

        if (seeker != null)
        {
            seeker.Signal();
        }
    }

    /// <summary>
    /// Makes frame the current one and dispatches it unless the seeker already did, then queues the
    /// frame at the offset. Example with offset 5: MoveTo(10) dispatches 10 and requests 15; a
    /// later MoveTo(15) waits on the seeker and skips its own dispatch if 15 is reported completed.
    /// </summary>
    private void MoveTo(int frame)
    {
        // Repeats are ignored, which is why SetFrame first clears currentFrame.
        if (frame == currentFrame)
        {
            return;
        }

        lock (offsetLock)
        {
            lock (frameLock)
            {
                currentFrame = frame;

                if (pendingOffset == 0)
                {
                    RequestFrame(frame);
                }
                else if (!seeker.IsActive())
                {
                    // With an offset set but the seeker cancelled, the frame is read directly.
                    RequestFrame(frame);
                }
                else if (!seeker.WaitFor(currentFrame))
                {
                    RequestFrame(frame);
                }
            }

            // The target is queued only when it lies from 0 to count - 1, so near the ends nothing
            // is queued. Request only records it; the thread runs it after a Signal from
            // RequestSeek.
            if (pendingOffset != 0)
            {
                int target = currentFrame + pendingOffset;
                if (target >= 0 && target < GetFrameCount())
                {
                    seeker.Request(target);
                }
            }
        }

        // Report about the change (even if it had just been tentatively buffered).
        OnPositionChanged(EventArgs.Empty);
    }

    public void AddPositionChangedHandler(EventHandler handler)
    {
        // Lock-free add: the combined delegate is stored only if the field still holds the value
        // it was built from, otherwise the loop retries with the newer value. Every Add and Remove
        // handler method in this file uses the same pattern.
        EventHandler current = positionChanged;
        EventHandler original;
        do
        {
            original = current;
            EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref positionChanged, combined, original);
        } while (current != original);
    }

    public void RemovePositionChangedHandler(EventHandler handler)
    {
        EventHandler current = positionChanged;
        EventHandler original;
        do
        {
            original = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref positionChanged, remaining, original);
        } while (current != original);
    }

    private void OnPositionChanged(EventArgs e)
    {
        // The field is read once so a concurrent remove cannot change it between the null check
        // and the call.
        EventHandler handler = positionChanged;
        if (handler != null)
        {
            handler(this, e);
        }
    }

    public TimeSpan Position
    {
        // While playing, the clock's time is clamped into the current frame's interval and the
        // duration. Example at 25 per second on frame 50: the interval is 2.00 to 2.04 seconds, so
        // a clock time of 2.10 gives 2.04 and 1.90 gives 2.00.
        get
        {
            double clockSeconds;
            lock (clockLock)
            {
                // When paused or without a clock, the position is the start of the current frame.
                if (GetState() == ellaZa.Player.PlayerState.Paused || clock == null)
                {
                    return TimeSpanHelper.FromSecondsPrecise(GetCurrentFrame() / GetFrameRate());
                }
                clockSeconds = clock.Position.TotalSeconds;
            }

            int frame = GetCurrentFrame();
            double frameSeconds = frame / GetFrameRate();
            TimeSpan duration = Duration;
            return TimeSpanHelper.FromSecondsPrecise(Math.Min(Math.Min(duration.TotalSeconds, (frame + 1) / GetFrameRate()),
                                                              Math.Max(frameSeconds, clockSeconds)));
        }
        // Rounds down to the frame containing the time: 2.03 seconds at 25 per second is 50.75, so
        // frame 50.
        set { SetFrame((int)Math.Floor(value.TotalSeconds * GetFrameRate())); }
    }

    /// <summary>
    /// Gets the state of the player.
    /// </summary>
    public ellaZa.Player.PlayerState GetState()
    {
        return state;
    }

    private void SetState(ellaZa.Player.PlayerState value)
    {
        if (value != state)
        {
            // The stopped event fires only when leaving a playing state for Paused, and before
            // state and stateChanged change, so its handlers still see the old state.
            if ((state == ellaZa.Player.PlayerState.PlayingBackward || state == ellaZa.Player.PlayerState.PlayingForward) &&
                value == ellaZa.Player.PlayerState.Paused)
            {
                OnStopped(EventArgs.Empty);
            }

            state = value;
            OnStateChanged(EventArgs.Empty);
        }
    }

    public void AddStateChangedHandler(EventHandler handler)
    {
        EventHandler current = stateChanged;
        EventHandler original;
        do
        {
            original = current;
            EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref stateChanged, combined, original);
        } while (current != original);
    }

    public void RemoveStateChangedHandler(EventHandler handler)
    {
        EventHandler current = stateChanged;
        EventHandler original;
        do
        {
            original = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref stateChanged, remaining, original);
        } while (current != original);
    }

    public void AddStoppedHandler(EventHandler handler)
    {
        EventHandler current = stopped;
        EventHandler original;
        do
        {
            original = current;
            EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref stopped, combined, original);
        } while (current != original);
    }

    public void RemoveStoppedHandler(EventHandler handler)
    {
        EventHandler current = stopped;
        EventHandler original;
        do
        {
            original = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref stopped, remaining, original);
        } while (current != original);
    }

    private void OnStateChanged(EventArgs e)
    {
        EventHandler handler = stateChanged;
        if (handler != null)
        {
            handler(this, e);
        }
    }

    private void OnStopped(EventArgs e)
    {
        EventHandler handler = stopped;
        if (handler != null)
        {
            handler(this, e);
        }
    }

    /// <summary>
    /// Gets the last exception which occurred during the playback. If
    /// none, it returns null.
    /// </summary>
    public IOException GetLastError()
    {
        return lastError;
    }

    private void SetLastError(IOException error)
    {
        lastError = error;
    }

    /// <summary>
    /// Replaces any running clock with a forward one. SetState must come before StartClock because
    /// the new clock reads the state to pick its direction and output.
    /// </summary>
    public void Play()
    {
        lock (clockLock)
        {
            Stop();
            SetState(ellaZa.Player.PlayerState.PlayingForward);
            StartClock();
        }
    }

    /// <summary>
    /// Same steps as Play but with PlayingBackward, so the new clock steps by -1 and its output
    /// comes from CreateSurface.
    /// </summary>
    public void Pause()
    {
        lock (clockLock)
        {
            Stop();
            SetState(ellaZa.Player.PlayerState.PlayingBackward);
            StartClock();
        }
    }

    public void Stop()
    {
        lock (clockLock)
        {
            SetState(ellaZa.Player.PlayerState.Paused);
            if (clock != null)
            {
                // Handlers are removed before clock.Stop joins the clock thread, so the stopped
                // event the thread raises as it exits does not reach OnClockStopped.
                clock.RemoveStoppedHandler(OnClockStopped);
                clock.RemoveTickHandler(OnClockTick);
                clock.Stop();
                clock = null;
            }
        }
    }

    /// <summary>
    /// Captures the current state of the player.
    /// </summary>
    public object SaveState()
    {
        // Returns an opaque snapshot that only RestoreState reads.
        PlayerState saved = new PlayerState();
        saved.state = GetState();
        saved.frame = GetCurrentFrame();
        saved.looping = IsLooping();
        saved.paused = IsPaused();
        return saved;
    }

    /// <summary>
    /// Restores the state of the player based on the given parameter.
    /// </summary>
    public void RestoreState(object value)
    {
        // Anything that is not a snapshot from SaveState throws.
        PlayerState saved = value as PlayerState;
        if (saved == null)
        {
            throw new ArgumentOutOfRangeException(ResourceStrings4.GetString(-194703540));
        }

        // Stopping first means SetLooping below only stores the flag instead of restarting a
        // clock.
        Stop();

        // The saved frame is clamped to the current sequence: 500 with 300 frames becomes 299, and
        // -3 becomes 0.
        SetFrame(Math.Min(GetFrameCount() - 1, Math.Max(0, saved.frame)));
        SetLooping(saved.looping);
        SetPaused(saved.paused);

        // Playback resumes in the saved direction; a saved Paused or any other state leaves the
        // player stopped.
        switch (saved.state)
        {
            case ellaZa.Player.PlayerState.PlayingForward:
                Play();
                break;
            case ellaZa.Player.PlayerState.PlayingBackward:
                Pause();
                break;
        }
    }

    private void StartClock()
    {
        // The clock snapshots frame, state, looping and output when constructed; handlers are
        // attached before Start so no tick is missed.
        clock = new PlaybackClock(this);
        UpdateVolume();
        clock.AddTickHandler(OnClockTick);
        clock.AddStoppedHandler(OnClockStopped);
        clock.Start();
    }

    private void OnClockTick(object sender, EventArgs e)
    {
        PlaybackClock source = (PlaybackClock)sender;
        // Runs on the clock thread, so MoveTo's dispatch and the positionChanged handlers run
        // there too.
        MoveTo(source.GetFrame());
    }

    private void OnClockStopped(object sender, EventArgs e)
    {
        // Stop is not run inline on the clock thread, where clock.Stop would join the very thread
        // it runs on.
        DelegateHelper.InvokeAsync(new Action(Stop));
    }

    private void UpdateVolume()
    {
        lock (clockLock)
        {
            if (clock != null)
            {
                clock.SoundVolume = MuteSound ? 0.0 : SoundVolume;
            }
        }
    }

    public void RequestFrame(int frame)
    {
        // The dispatch runs inside the cache's access to the frame, so the frame object is only
        // used while the cache holds it.
        frameCache.Get(frame, result => DispatchFrame(result));
    }

    private void DispatchFrame(IResultInfo frame)
    {
        // For an unreadable frame, stopping, storing the error and setting IOError are handed to
        // DelegateHelper.InvokeAsync instead of done inline. The error is stored before the state
        // changes, so stateChanged handlers can read it through GetLastError.
        if (!frame.IsValid)
        {
            DelegateHelper.InvokeAsync(new Action(() =>
            {
                Stop();
                SetLastError(frame.GetError());
                SetState(ellaZa.Player.PlayerState.IOError);
            }));
            return;
        }

        // Sinks are updated in parallel, so ReportResult must be safe to call concurrently for different
        // sinks.
        Parallel.ForEach(GetSinks(), sink => sink.ReportResult(frame));
    }

    private void OnRecordChanged(object sender, EventArgs e)
    {
        // Re-sends the current frame only to the record that raised the change.
        IRecordSource record = (IRecordSource)sender;
        frameCache.Get(GetCurrentFrame(), frame => record.ReportResult(frame));
    }

    /// <summary>
    /// Called by the seeker thread; targets outside the sequence are ignored.
    /// </summary>
    private void OnSeek(int frame)
    {
        if (frame >= 0 && frame < GetFrameCount())
        {
            RequestFrame(frame);
        }
    }

    /// <summary>
    /// Decodes the sound samples of a frame and writes them to the output stream,
    /// skipping samples when the output lags behind.
    /// </summary>
    private sealed class SegmentWriter
    {
        private readonly int packageIndex;
        private readonly int streamIndex;
        private readonly AudioDecoder decoder;
        private readonly byte[] buffer;
        private readonly IAudioStream stream;
        private bool started;
        /// <summary>
        /// Delay of the first frame that had one; with startTime it anchors the lag calculation.
        /// </summary>
        private TimeSpan? startDelay;
        private double startTime;
        /// <summary>
        /// Seconds of output dropped so far, counted so the same lag is not skipped twice.
        /// </summary>
        private double skippedSeconds;

        public SegmentWriter(int packageIndex, int streamIndex, AudioDecoder decoder, IAudioStream stream)
        {
            this.packageIndex = packageIndex;
            this.streamIndex = streamIndex;
            this.decoder = decoder;
            // One frame's decoded samples go into this buffer, sized from the decoder's format.
            buffer = new byte[decoder.GetFormat().GetByteSize()];
            this.stream = stream;
        }

        /// <summary>
        /// Order matters: WriteSamples runs before UpdateStart, so the first frame never skips, and
        /// the stream is flushed once, after the first write.
        /// </summary>
        public void Write(IResultInfo frame)
        {
            if (stream == null)
            {
                throw new InvalidOperationException(ResourceStrings4.GetString(-194608066));
            }

            int offset, count;
            frame.GetIndexRange(packageIndex, streamIndex, out offset, out count);
            TimeSpan? delay = frame.GetDelay(packageIndex, streamIndex);
            int length = decoder.Decode(frame.GetData(), count, offset, buffer);
            WriteSamples(length, delay);
            UpdateStart(delay);
            EnsureStarted();
        }

        private void WriteSamples(int length, TimeSpan? delay)
        {
            int skip = GetSkipLength(delay);
            // If the skip covers the whole block, nothing is written and only length is counted as
            // skipped. Dividing by GetSampleCount converts the skip to seconds.
            if (skip < length)
            {
                stream.Write(buffer, skip, length - skip);
            }
            else
            {
                skip = length;
            }
            skippedSeconds += skip / (double)stream.GetSampleCount();
        }

        private int GetSkipLength(TimeSpan? delay)
        {
            // Lag is the frame time elapsed since the first frame minus the stream time played and
            // the time already skipped. Above 0.3 seconds half the lag is dropped, rounded down to
            // a multiple of GetErrorCount times GetTotalFrames. Example: lag 0.35, GetSampleCount
            // 44100 and a multiple of 4 give 7717, trimmed to 7716.
            if (delay.HasValue && startDelay.HasValue)
            {
                double elapsed = (delay.Value - startDelay.Value).TotalSeconds;
                double played = stream.GetTime() - startTime;
                double lag = elapsed - played - skippedSeconds;
                if (lag > 0.3)
                {
                    int length = (int)(0.5 * lag * stream.GetSampleCount());
                    return length - length % (decoder.GetFormat().GetErrorCount() * decoder.GetFormat().GetTotalFrames());
                }
            }
            return 0;
        }

        private void UpdateStart(TimeSpan? delay)
        {
            // Set once, from the first frame that has a delay; while frames have none, startDelay
            // stays null and startTime is taken again on each frame.
            if (!startDelay.HasValue)
            {
                startDelay = delay;
                startTime = stream.GetTime();
            }
        }

        private void EnsureStarted()
        {
            if (!started)
            {
                stream.Flush();
                started = true;
            }
        }
    }

    /// <summary>
    /// Drives the playback in real time on a background thread.
    /// </summary>
    private sealed class PlaybackClock
    {
        private readonly Thread thread;
        private readonly int frameCount;
        private readonly double frameRate;
        private readonly int direction;
        private readonly DateTime startTime;
        private DateTime lastTickTime;
        private int frame;
        private readonly TimeSpan startPosition;
        private readonly bool looping;
        private readonly FrameCache frameCache;
        private readonly IAudioStream stream;
        private readonly SegmentWriter writer;
        private EventHandler tick;
        private EventHandler stopped;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        private static readonly TraceWriter Log = new TraceWriter(typeof(PlaybackClock));

        /// <summary>
        /// Captures everything it needs from the player at construction, so later changes to state,
        /// looping or frame need a new clock. The thread is created here but only started by Start.
        /// </summary>
        public PlaybackClock(SoundPlayer player)
        {
            frameCount = player.GetFrameCount();
            frameRate = player.GetFrameRate();
            startPosition = TimeSpanHelper.FromSecondsPrecise(player.GetCurrentFrame() / frameRate);
            startTime = DateTime.Now;
            frame = player.GetCurrentFrame();
            lastTickTime = startTime;
            direction = GetDirection(player.GetState());
            looping = player.IsLooping();
            frameCache = player.frameCache;
            // Output can stay null when there is no sound, the state is not a playing one, or
            // creation failed; the clock then only raises ticks.
            CreateOutput(player, out stream, out writer);
            thread = new Thread(Run) { Name = ResourceStrings4.GetString(-194704264), IsBackground = true };
        }

        /// <summary>
        /// With looping set, time runs from the start position and start time; otherwise from the
        /// last ticked frame and that tick's time. Direction gives the sign: reversing from 4
        /// seconds for 1.5 seconds gives 2.5.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                TimeSpan origin;
                DateTime since;
                if (looping)
                {
                    origin = startPosition;
                    since = startTime;
                }
                else
                {
                    origin = TimeSpanHelper.FromSecondsPrecise(frame / frameRate);
                    since = lastTickTime;
                }
                return origin + new TimeSpan(Math.Sign(direction) * (DateTime.Now - since).Ticks);
            }
        }

        public int GetFrame()
        {
            return frame;
        }

        public double SoundVolume
        {
            get { return stream == null ? 0.0 : stream.GetVolume(); }
            set
            {
                if (stream != null)
                {
                    stream.SetVolume(value);
                }
            }
        }

        public void AddTickHandler(EventHandler handler)
        {
            EventHandler current = tick;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref tick, combined, original);
            } while (current != original);
        }

        public void RemoveTickHandler(EventHandler handler)
        {
            EventHandler current = tick;
            EventHandler original;
            do
            {
                original = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref tick, remaining, original);
            } while (current != original);
        }

        public void AddStoppedHandler(EventHandler handler)
        {
            EventHandler current = stopped;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref stopped, combined, original);
            } while (current != original);
        }

        public void RemoveStoppedHandler(EventHandler handler)
        {
            EventHandler current = stopped;
            EventHandler original;
            do
            {
                original = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref stopped, remaining, original);
            } while (current != original);
        }

        public void Start()
        {
            thread.Start();
        }

        public void Stop()
        {
            // If the thread already ended by itself at the end of the range, nothing is done here.
            if (thread.IsAlive)
            {
                stopEvent.Set();
                thread.Join();
                stopEvent.Dispose();
            }
        }

        private void Run()
        {
            // Tick n is due n / frameRate seconds after startTime, so the first wait is for tick
            // 1.
            int tickCount = 1;
            try
            {
                while (!stopEvent.WaitOne(0))
                {
                    // At the last frame in the playing direction, or the first when reversing, the
                    // loop ends itself by setting stopEvent.
                    if (IsAtEnd())
                    {
                        stopEvent.Set();
                    }
                    else
                    {
                        int next = WaitForNextFrame(ref tickCount);
                        // lastTickTime and frame are updated before the tick so handlers and
                        // Position see the new frame.
                        lastTickTime = DateTime.Now;
                        frame = next;
                        OnTick(next);
                        tickCount++;
                    }
                }
            }
            finally
            {
                // The audio stream is released and the cache's prefetch thread stopped however the
                // loop ends, including on an exception.
                if (stream != null)
                {
                    stream.Dispose();
                }
                frameCache.Stop();
            }
            // Raised on every exit, but Stop removes the player's handler first, so the player
            // only hears of endings at the range limit.
            DelegateHelper.RaiseEvent(this, stopped);
        }

        private bool IsAtEnd()
        {
            return !IsInRange(frame + direction);
        }

        private int WaitForNextFrame(ref int tickCount)
        {
            // Ahead of schedule, prefetch starts at the next frame and the thread sleeps until it
            // is due. Behind with looping set, frames that should already have played are skipped:
            // 0.2 seconds late at 25 per second skips 5, so 41 becomes 46, clamped to the last
            // frame, and tickCount advances by the frames actually skipped. Behind without
            // looping, the next frame plays at once.
            int next = frame + direction;
            TimeSpan wait = startTime + TimeSpanHelper.FromSecondsPrecise(tickCount / frameRate) - DateTime.Now;
            if (wait > TimeSpan.Zero)
            {
                frameCache.StartPrefetch(next, direction);
                Thread.Sleep(wait);
            }
            else if (looping)
            {
                int skipped = (int)Math.Round(Math.Abs(wait.TotalSeconds) * frameRate);
                int target = Clamp(next + skipped * direction);
                skipped = Math.Abs(target - next);
                tickCount = tickCount + skipped;
                next = target;
                frameCache.StartPrefetch(next, direction);
            }
            return next;
        }

        private void OnTick(int value)
        {
            DelegateHelper.RaiseEvent(this, tick);
            if (writer != null)
            {
                // Audio is written inside the cache's access to the same frame number the tick
                // reported.
                frameCache.Get(value, writer.Write);
            }
        }

        /// <summary>
        /// Paused or any other state gives 0.
        /// </summary>
        private static int GetDirection(ellaZa.Player.PlayerState value)
        {
            if (value == ellaZa.Player.PlayerState.PlayingForward)
            {
                return 1;
            }
            if (value == ellaZa.Player.PlayerState.PlayingBackward)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Forward playback writes through CreateBuffer and backward through CreateSurface; a
        /// failure is logged and the clock then runs without sound.
        /// </summary>
        private static void CreateOutput(SoundPlayer player, out IAudioStream output, out SegmentWriter segmentWriter)
        {
            output = null;
            segmentWriter = null;
            if (player.IsSoundAvailable)
            {
                IStatisticsCounter format = player.soundSource.GetFormat();
                try
                {
                    switch (player.GetState())
                    {
                        case ellaZa.Player.PlayerState.PlayingForward:
                            output = player.segmentFactory.CreateBuffer(format.GetDroppedFrames(), format.GetErrorCount(), format.GetTotalFrames());
                            break;
                        case ellaZa.Player.PlayerState.PlayingBackward:
                            output = player.segmentFactory.CreateSurface(format.GetDroppedFrames(), format.GetErrorCount(), format.GetTotalFrames());
                            break;
                        default:
                            return;
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, ResourceStrings4.GetString(-194704256));
                    return;
                }
                segmentWriter = player.soundSource.CreateSampler(output);
            }
        }

        private bool IsInRange(int value)
        {
            return 0 <= value && value < frameCount;
        }

        private int Clamp(int value)
        {
            return Math.Max(0, Math.Min(frameCount - 1, value));
        }
    }

    /// <summary>
    /// Locates the sound track of the sequence.
    /// </summary>
    private sealed class SoundSourceSelector
    {
        private readonly int packageIndex;
        private readonly int streamIndex;
        private readonly AudioDecoder decoder;

        private SoundSourceSelector(int packageIndex, int streamIndex, IShortReader reader, IPayloadSource payload)
        {
            this.packageIndex = packageIndex;
            this.streamIndex = streamIndex;
            decoder = new AudioDecoder(reader, payload);
        }

        /// <summary>
        /// Uses the first package whose header is Sound and that package's first stream; the
        /// payload is the first child of the group at the same index. Returns null when no package
        /// matches or the match has no stream.
        /// </summary>
        public static SoundSourceSelector Find(IFrameSequence sequence)
        {
            IReadOnlyList<ISkeletonPackage> packages = sequence.GetTrack().GetKeyframes();
            Pair10<ISkeletonPackage, int> match = packages
                .Select((package, index) => new Pair10<ISkeletonPackage, int>(package, index))
                .FirstOrDefault(pair => pair.GetFirst().GetHeader() == ellaZa.Format.TrackKind.Sound);
            if (match != null)
            {
                IShortReader reader = match.GetFirst().GetStreams().FirstOrDefault();
                if (reader != null)
                {
                    IPayloadSource payload = sequence.GetGroup().GetGroups().ElementAt(match.GetSecond()).GetChildren().FirstOrDefault();
                    return new SoundSourceSelector(match.GetSecond(), 0, reader, payload);
                }
            }
            return null;
        }

        public IStatisticsCounter GetFormat()
        {
            return decoder.GetFormat();
        }

        public SegmentWriter CreateSampler(IAudioStream stream)
        {
            return new SegmentWriter(packageIndex, streamIndex, decoder, stream);
        }
    }

    /// <summary>
    /// A cached copy of a frame.
    /// </summary>
    private sealed class BufferedFrame : IResultInfo
    {
        private int count;
        private byte[] data;
        private IOException error;
        private readonly int[][] counts;
        private readonly int[][] offsets;
        private readonly TimeSpan?[][] delays;

        /// <summary>
        /// One jagged array per value, sized by each package's stream count, so every package and
        /// stream index of the sequence has a slot.
        /// </summary>
        public BufferedFrame(int[] streamCounts)
        {
            counts = streamCounts.Select(length => new int[length]).ToArray();
            offsets = streamCounts.Select(length => new int[length]).ToArray();
            delays = streamCounts.Select(length => new TimeSpan?[length]).ToArray();
            data = new byte[0];
        }

        /// <summary>
        /// Copies a live frame so it stays valid after the shared sequence moves on. The data array
        /// only grows, so after reuse it can be longer than the frame's data; readers must go by
        /// the index ranges, not its length.
        /// </summary>
        public void Load(IResultInfo frame)
        {
            count = frame.GetCount();
            IsValid = frame.IsValid;
            error = frame.GetError();
            if (GetData() == null || GetData().Length < frame.GetData().Length)
            {
                data = new byte[frame.GetData().Length];
            }
            Buffer.BlockCopy(frame.GetData(), 0, GetData(), 0, frame.GetData().Length);
            CopyIndices(frame);
        }

        private void CopyIndices(IResultInfo frame)
        {
            for (int package = 0; package < counts.Length; package++)
            {
                for (int stream = 0; stream < counts[package].Length; stream++)
                {
                    int offset, length;
                    frame.GetIndexRange(package, stream, out offset, out length);
                    counts[package][stream] = length;
                    offsets[package][stream] = offset;
                    delays[package][stream] = frame.GetDelay(package, stream);
                }
            }
        }

        public bool IsValid { get; private set; }

        public int GetCount()
        {
            return count;
        }

        public byte[] GetData()
        {
            return data;
        }

        public IOException GetError()
        {
            return error;
        }

        public void GetIndexRange(int package, int stream, out int offset, out int length)
        {
            offset = offsets[package][stream];
            length = counts[package][stream];
        }

        public TimeSpan? GetDelay(int package, int stream)
        {
            return delays[package][stream];
        }
    }

    /// <summary>
    /// Requests frames at a seek offset on a background thread.
    /// </summary>
    private sealed class AsyncSeeker : IDisposable
    {
        private Thread thread;
        private ManualResetEventSlim requestEvent;
        private ManualResetEventSlim doneEvent;
        private Action<int> callback;
        /// <summary>
        /// -1 means nothing requested or nothing completed yet.
        /// </summary>
        private int requested;
        private int completed;
        private bool disposed;
        /// <summary>
        /// Set by Request and cleared by Cancel; MoveTo waits on the seeker only while it is set.
        /// </summary>
        private bool active;
        private object sync = new object();

        public AsyncSeeker(Action<int> callback)
        {
            this.callback = callback;
            lock (sync)
            {
                requested = -1;
                completed = -1;
            }
            requestEvent = new ManualResetEventSlim();
            // doneEvent starts set, so WaitFor does not block before the first run.
            doneEvent = new ManualResetEventSlim(true);
            disposed = false;
            thread = new Thread(Loop);
            thread.Start();
        }

        private void Loop()
        {
            // Waits for Signal or Dispose, runs the callback for the latest requested frame under
            // sync, records it as completed, then sets doneEvent. doneEvent is reset for the run
            // so WaitFor blocks until it ends.
            while (!disposed)
            {
                requestEvent.Wait();
                if (disposed)
                {
                    return;
                }
                doneEvent.Reset();
                lock (sync)
                {
                    if (requested != -1)
                    {
                        callback(requested);
                    }
                    completed = requested;
                }
                requestEvent.Reset();
                doneEvent.Set();
            }
            requestEvent.Dispose();
            doneEvent.Dispose();
        }

        public void Request(int frame)
        {
            lock (sync)
            {
                active = true;
                requested = frame;
                // Only records the target; the thread runs it after a Signal.
                requestEvent.Reset();
            }
        }

        public void Signal()
        {
            lock (sync)
            {
                // No wake when the requested frame was already completed, so a repeated
                // RequestSeek does not dispatch it twice.
                if (completed != requested)
                {
                    requestEvent.Set();
                }
            }
        }

        public bool WaitFor(int frame)
        {
            // Up to 100 checks, each after any run in progress ends and followed by a 10 ms pause
            // on a mismatch, so it gives up after about one second if the seeker never reaches the
            // frame.
            for (int attempt = 0; attempt < 100; attempt++)
            {
                doneEvent.Wait();
                lock (sync)
                {
                    if (completed == frame)
                    {
                        return true;
                    }
                    Thread.Sleep(10);
                }
            }
            return false;
        }

        public void Cancel()
        {
            lock (sync)
            {
                active = false;
            }
        }

        public bool IsActive()
        {
            return active;
        }

        public void Dispose()
        {
            lock (sync)
            {
                // Wakes the thread so it sees disposed and returns.
                disposed = true;
                requestEvent.Set();
            }
        }
    }

    /// <summary>
    /// Keeps a limited number of frames in memory and reads ahead in the
    /// playback direction.
    /// </summary>
    private sealed class FrameCache
    {
        private readonly IFrameSequence sequence;
        /// <summary>
        /// Stream count per package, used to size every BufferedFrame.
        /// </summary>
        private int[] streamCounts;
        private readonly Dictionary<int, BufferedFrame> frames;
        private readonly int capacity;
        private volatile Thread prefetchThread;
        private volatile int prefetchStart;
        private volatile int prefetchStep;
        private readonly ReaderWriterLockSlim cacheLock = new ReaderWriterLockSlim();
        private readonly object threadLock = new object();
        private readonly AutoResetEvent prefetchEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent stopEvent = new AutoResetEvent(false);

        public FrameCache(IFrameSequence sequence, int capacity)
        {
            this.sequence = sequence;
            streamCounts = sequence.GetTrack().GetKeyframes().Select(package => package.GetStreams().Count()).ToArray();
            frames = new Dictionary<int, BufferedFrame>(capacity);
            this.capacity = capacity;
        }

        public int GetFrameCount()
        {
            return sequence.GetFrameCount();
        }

        /// <summary>
        /// Runs action on the frame, from the cache when present, otherwise straight from the
        /// shared sequence. A cached entry stays locked for the whole action, so eviction, which
        /// only takes entries it can lock, cannot reuse it meanwhile. On a miss the sequence
        /// monitor is taken and the cache checked again; if still missing, that monitor is held
        /// through the seek and the action, the same one TryCache locks while loading.
        /// </summary>
        public void Get(int frame, Action<IResultInfo> action)
        {
            cacheLock.EnterReadLock();
            BufferedFrame cached;
            try
            {
                if (!frames.TryGetValue(frame, out cached))
                {
                    Monitor.Enter(sequence);
                    if (frames.TryGetValue(frame, out cached))
                    {
                        Monitor.Exit(sequence);
                    }
                    else
                    {
                        cached = null;
                    }
                }
                if (cached != null)
                {
                    Monitor.Enter(cached);
                }
            }
            finally
            {
                cacheLock.ExitReadLock();
            }

            if (cached != null)
            {
                try
                {
                    action(cached);
                }
                finally
                {
                    Monitor.Exit(cached);
                }
            }
            else
            {
                try
                {
                    // The sequence is moved to the frame and its current frame passed on directly,
                    // without being copied into the cache.
                    sequence.TrySeek(frame);
                    action(sequence.CurrentFrame);
                }
                finally
                {
                    Monitor.Exit(sequence);
                }
            }
        }

        /// <summary>
        /// Called by the clock thread as it exits, so prefetching ends with playback.
        /// </summary>
        public void Stop()
        {
            lock (threadLock)
            {
                if (prefetchThread != null)
                {
                    stopEvent.Set();
                    prefetchThread.Join();
                    prefetchThread = null;
                }
            }
        }

        /// <summary>
        /// Creates the prefetch thread on first use, then sets where and in which direction to read
        /// ahead and wakes it; a pass already running keeps its old values and the new ones apply
        /// to the next pass.
        /// </summary>
        public void StartPrefetch(int start, int step)
        {
            lock (threadLock)
            {
                if (prefetchThread == null)
                {
                    Thread created = new Thread(Prefetch);
                    created.Name = ResourceStrings4.GetString(-194704296);
                    created.IsBackground = true;
                    prefetchThread = created;
                    prefetchThread.Start();
                }
                prefetchStart = start;
                prefetchStep = step;
                prefetchEvent.Set();
            }
        }

        private void Prefetch()
        {
            bool stop;
            do
            {
                WaitHandle[] handles = { prefetchEvent, stopEvent };
                // Index 1 is stopEvent, so a stop ends the thread; a prefetch wake reads the start
                // and step.
                stop = WaitHandle.WaitAny(handles) == 1;
                // If threadLock is busy, as while StartPrefetch writes new values, this wake is
                // dropped.
                if (!stop && Monitor.TryEnter(threadLock))
                {
                    int start = prefetchStart;
                    int step = prefetchStep;
                    Monitor.Exit(threadLock);
                    // Walks from start in step's direction until it leaves the sequence, fails to
                    // cache a frame, or is stopped.
                    for (int frame = start; 0 <= frame && frame < GetFrameCount(); frame += step)
                    {
                        if (!TryCache(frame, start))
                        {
                            break;
                        }
                        if (stopEvent.WaitOne(0))
                        {
                            stop = true;
                            break;
                        }
                    }
                }
            } while (!stop);
        }

        /// <summary>
        /// An already cached frame counts as success. When full, a frame outside the span from
        /// origin to frame is evicted and its BufferedFrame reused; if none can be freed the method
        /// returns false and the prefetch pass ends. Loading happens under the sequence monitor, as
        /// in Get, and the entry is added under the write lock.
        /// </summary>
        private bool TryCache(int frame, int origin)
        {
            cacheLock.EnterUpgradeableReadLock();
            try
            {
                if (frames.ContainsKey(frame))
                {
                    return true;
                }

                BufferedFrame entry = null;
                if (frames.Count == capacity)
                {
                    // Example: prefetch from 100 towards 110 keeps keys 100 to 110 and may evict
                    // 95 or 120.
                    int evicted = FindEvictable(Math.Min(frame, origin), Math.Max(frame, origin));
                    if (evicted >= 0)
                    {
                        cacheLock.EnterWriteLock();
                        try
                        {
                            entry = frames[evicted];
                            // An entry locked by Get is in use and is not taken; the method then
                            // returns false.
                            if (Monitor.TryEnter(entry))
                            {
                                frames.Remove(evicted);
                                Monitor.Exit(entry);
                            }
                            else
                            {
                                entry = null;
                            }
                        }
                        finally
                        {
                            cacheLock.ExitWriteLock();
                        }
                    }
                    if (entry == null)
                    {
                        return false;
                    }
                }

                if (entry == null)
                {
                    entry = new BufferedFrame(streamCounts);
                }
                lock (sequence)
                {
                    sequence.TrySeek(frame);
                    entry.Load(sequence.CurrentFrame);
                }

                cacheLock.EnterWriteLock();
                try
                {
                    frames.Add(frame, entry);
                    return true;
                }
                finally
                {
                    cacheLock.ExitWriteLock();
                }
            }
            finally
            {
                cacheLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Returns the first key outside low to high whose entry is not locked at that moment, or
        /// -1.
        /// </summary>
        private int FindEvictable(int low, int high)
        {
            foreach (int key in frames.Keys)
            {
                if (key < low || key > high)
                {
                    BufferedFrame entry = frames[key];
                    if (Monitor.TryEnter(entry))
                    {
                        Monitor.Exit(entry);
                        return key;
                    }
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Snapshot made by SaveState and read back by RestoreState.
    /// </summary>
    private sealed class PlayerState
    {
        public ellaZa.Player.PlayerState state;
        public int frame;
        public bool looping;
        public bool paused;
    }
}
