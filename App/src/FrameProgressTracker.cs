using System;
using System.Linq;

/// <summary>
/// Base of the jobs that step through the project's frames on the session's dispatcher (tracking,
/// playback, export, calibration stages). Each time the session reports a frame move it queues one
/// Run and marks that frame processed; the progress bar shows the job's caption, how many frames
/// of BeginFrame..EndFrame are done, and the time per frame.
/// </summary>
internal abstract class FrameProgressTracker : TimedProcess
{
	protected int currentFrame;
	protected bool[] processedFrames;

	protected int refreshFrameThreshold;
	protected int _currentBackgroundThreadFrame;
	protected int _currentMainThreadFrame;
	protected DateTime lastRealtimerRenderTimeStamp;

	protected FrameProgressTracker(MotionCaptureSession session, bool isEnabled) : base(session, isEnabled)
	{
		processedFrames = new bool[session.FramesCount];
	}

	/// <summary>
	/// The job covers the project's region of interest unless a subclass gives its own range.
	/// </summary>
	public virtual int BeginFrame
	{
		get { return context.Project.RegionOfInterest.BeginFrame; }
	}

	public virtual int EndFrame
	{
		get { return context.Project.RegionOfInterest.EndFrame; }
	}

	/// <summary>
	/// The step title shown on the progress bar.
	/// </summary>
	protected virtual string Caption
	{
		get { return string.Empty; }
	}

	/// <summary>
	/// Called by the session when the current frame moved while the job runs.
	/// </summary>
	public override void Initialize()
	{
		processedFrames[context.CurrentFrame] = true;
		context.Dispatcher.BeginInvoke(GetDispatcherPriority(), runAction);
	}

	protected override int GetItemCount()
	{
		return processedFrames.Count(processed => processed);
	}

	protected void ResetTimers()
	{
		runStopwatch.Reset();
		totalStopwatch.Reset();
		context.ProcessingProgress.Show(true, Caption);
	}

	/// <summary>
	/// Progress is the share of the range's frames already processed, so it counts the same way
	/// forward and backward.
	/// </summary>
	protected void UpdateProgress()
	{
		int done = GetItemCount();
		int total = EndFrame - BeginFrame + 1;
		TimeSpan elapsed = runStopwatch.Elapsed;
		context.ProcessingProgress.Progress = total > 0 ? Math.Min(1.0, (double)done / total) : 0.0;
		context.ProcessingProgress.SecondsPerFrame = done > 0 ? elapsed.TotalSeconds / done : 0.0;
		context.ProcessingProgress.RemainingTime = done > 0 ? TimeSpan.FromSeconds(elapsed.TotalSeconds / done * Math.Max(total - done, 0)) : null;
		context.ProcessingProgress.ElapsedTime = totalStopwatch.Elapsed;
	}

	protected virtual void HideProgress()
	{
		HideProgress(true);
	}

	protected void HideProgress(bool hideTimePerFrame)
	{
		context.ProcessingProgress.Hide(hideTimePerFrame);
	}

	/// <summary>
	/// Redraws the scene at once when forced, otherwise at most once per refreshFrameThreshold
	/// milliseconds.
	/// </summary>
	protected void RefreshIfNeeded(bool force)
	{
		DateTime now = DateTime.Now;
		if (force || (now - lastRealtimerRenderTimeStamp).TotalMilliseconds > refreshFrameThreshold)
		{
			lastRealtimerRenderTimeStamp = now;
			_currentMainThreadFrame = context.CurrentFrame;
			context.Scene.DrawAndPresent();
		}
	}
}
