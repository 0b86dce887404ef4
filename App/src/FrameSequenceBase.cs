/*
 * Counts frames backward from EndFrame: Flush resets and starts at EndFrame, then each
 * TryStepFrame call steps back one frame until BeginFrame, frame zero or a pause stops it, and
 * then calls OnStarted and RaiseTickedIfRunning instead.
 */
using evveTix;
using zalleLixMath;
using zensaNix;
using System.Windows;

internal abstract class FrameSequenceBase : FrameProgressTracker
{
	protected FrameSequenceBase(MotionCaptureSession session, bool isEnabled) : base(session, isEnabled)
	{
	}

	public sealed override void Flush()
	{
		base.Flush();
		this.OnStart();
		this.currentFrame = this.EndFrame;
		this.SetRunning(true);
		this.context.CurrentFrame = this.EndFrame;
	}

	protected void TryStepFrame()
	{
		if (this.context.CurrentFrame > this.BeginFrame && this.context.CurrentFrame > 0 && !this.IsPaused())
		{
			this.currentFrame -= 1;
			this.context.CurrentFrame = this.currentFrame;
			return;
		}
		this.OnStarted();
		this.RaiseTickedIfRunning();
	}
}
