using System;
using System.Diagnostics;
using System.Windows.Threading;

/// <summary>
/// Steps through the recorded frames one per dispatcher callback, forward or backward, and
/// reprocesses the visited range when it stops.
/// </summary>
internal sealed class FramePlayer : FrameProgressTracker
{
	int originalBeginFrame;
	int originalEndFrame;

	readonly string perfCounterName;
	readonly Action<FramePlayer> clipFinished;

	protected readonly Stopwatch playbackTimer = new Stopwatch();
	protected readonly Stopwatch frameTimer = new Stopwatch();

	readonly bool forward;
	TimeSpan notificationPeriod = TimeSpan.FromSeconds(0.33);
	object tag;

	#region Properties

	public bool IsForward() { return forward; }
	public TimeSpan GetFrameInterval() { return notificationPeriod; }

	public void SetFrameInterval(TimeSpan period)
	{
		notificationPeriod = period;
	}


	public object Tag{set{tag = value;} get{return tag;}}

	public override int BeginFrame
	{
		get{return originalBeginFrame;}
	}

	public override int EndFrame
	{
		get{return originalEndFrame;}
	}

	#endregion

	public FramePlayer(MotionCaptureSession project, bool forward, string perfCounterName, Action<FramePlayer> complited, bool refreshImage = true) : base(project, refreshImage)
	{
		this.forward = forward;

		this.perfCounterName = perfCounterName;

		clipFinished =  complited;
	}

	protected override void OnStart()
	{
		frameTimer.Start();

		ResetTimers();

		context.Evaluations = 0;
		context.EvaluationsPerSecond = 0d;

		playbackTimer.Start();

		context.SuppressPropertyChangedForTracking = true;
	}

	protected override string Caption
	{ get {
		return perfCounterName;
	} }

	/// <summary>
	/// The region bounds must be read before the base flush and OnStart, because BeginFrame and
	/// EndFrame return them and the start frame is taken from them.
	/// </summary>
	public override void Flush()
	{
		context.GetRegionFrames(IsForward(), out originalBeginFrame, out originalEndFrame);
		
		base.Flush();

		OnStart();

		SetRunning(true);
		SetPaused(false);

		for (int i = 0; i < processedFrames.Length; i++)
			processedFrames[i] = false;

		// Forward playback starts at the region's first frame, backward playback at its last.
		currentFrame = IsForward() ? BeginFrame : EndFrame;

		context.CurrentFrame = currentFrame;
	}

	public void Execute()
	{
		RefreshIfIntervalElapsed();

		// While property notifications are suppressed the step runs at Normal priority; once a
		// refresh has re-enabled them it drops to Background so the UI can redraw.
		DispatcherPriority priority = context.SuppressPropertyChangedForTracking ? DispatcherPriority.Normal : DispatcherPriority.Background;
		context.Dispatcher.BeginInvoke(priority, new Action(DoMove));
	}

	protected override void Run()
	{
		UpdateProgress();
		NotifyClipFinished();
	}

	private void NotifyClipFinished()
	{
		if (clipFinished != null)
			clipFinished(this);
	}

	/// <summary>
	/// Reprocesses only the frames actually visited: from the region start up to the current frame
	/// when forward, or from the current frame to the region end when backward.
	/// </summary>
	protected override void OnStarted()
	{
		HideProgress();

		int minBeginFrame;
		int maxEndFrame;

		if (IsForward())
		{
			minBeginFrame = originalBeginFrame;
			maxEndFrame = context.CurrentFrame;
		}
		else
		{
			minBeginFrame = context.CurrentFrame;
			maxEndFrame = originalEndFrame;
		}

		// The range is clamped to the project's region of interest and to valid frame indices 0 to
		// FramesCount - 1.
		minBeginFrame = Math.Max(Math.Max(minBeginFrame, context.Project.RegionOfInterest.BeginFrame), 0);
		maxEndFrame = Math.Min(Math.Min(maxEndFrame, context.Project.RegionOfInterest.EndFrame), context.FramesCount - 1);

		context.ReprocessRange(minBeginFrame, maxEndFrame);
		context.Scene.DrawAndPresent();

		SetRunning(false);
		SetPaused(false);

		context.SuppressPropertyChangedForTracking = false;
	}

	/// <summary>
	/// Returns false when paused or when the region or clip end is reached, and in that case it
	/// finishes the run through OnStarted.
	/// </summary>
	protected bool AdvanceFrame()
	{
		if (!IsPaused())
		{
			if (IsForward())
			{
				// Both limits are checked because the region end may lie past the last recorded
				// frame.
				if (currentFrame < EndFrame && currentFrame < context.FramesCount - 1)
				{
					++currentFrame;
					context.CurrentFrame = currentFrame;
					context.SuppressPropertyChangedForTracking = true;
					return true;
				}
			}
			else
			{
				if (currentFrame > BeginFrame && currentFrame > 0)
				{
					--currentFrame;
					context.CurrentFrame = currentFrame;
					context.SuppressPropertyChangedForTracking = true;
					return true;
				}
			}
		}
		
		OnStarted();
		RaiseTickedIfRunning();
		return false;
	}

	protected void RefreshIfIntervalElapsed()
	{
		// Markers and progress are refreshed at most once per interval, about three times a second
		// by default, instead of on every frame.
		if (playbackTimer.Elapsed > GetFrameInterval())
		{
			context.Scene.DrawAndPresent();
			playbackTimer.Restart();
			UpdateProgress();
			context.SuppressPropertyChangedForTracking = false;
		}
	}

	protected override DispatcherPriority GetDispatcherPriority()
	{
		return DispatcherPriority.Normal;
	}

	private void DoMove()
	{
		AdvanceFrame();
	}
}
