internal abstract class PlaybackStage : FrameProgressTracker
{
	public override void Flush()
	{
		base.Flush();
		OnStart();
		currentFrame = BeginFrame;
		SetRunning(true);
		context.CurrentFrame = BeginFrame;
	}

	protected void AdvanceFrame()
	{
		// Stops at the stage end, the last project frame or a pause, and then completes the stage.
		if (context.CurrentFrame < EndFrame && context.CurrentFrame < context.FramesCount - 1 && !IsPaused())
		{
			currentFrame++;
			context.CurrentFrame = currentFrame;
			return;
		}
		OnStarted();
		RaiseTickedIfRunning();
	}

	protected PlaybackStage(MotionCaptureSession session, bool isEnabled) : base(session, isEnabled)
	{
	}
}
