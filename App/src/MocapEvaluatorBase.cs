/*
 * Runs pose evaluation one frame at a time. Run starts a CharacterPlayback over the pose sources
 * from GetFrames. When it completes, OnRunnerCompleted records the evaluation count and rate,
 * writes the root poses into each character's current frame, calls the progress hooks and advances
 * the frame.
 */
using System;
using System.Collections.Generic;
using evveTix;
using evveTix.CharacterAnimation;

internal abstract class MocapEvaluatorBase : PlaybackStage {
	protected CharacterPlayback mocapRunner;
	protected int trajectoryPasses = 1;

	protected MocapEvaluatorBase(MotionCaptureSession location) : base(location, true) {
		InitializeFilterPasses();
	}

	/// <summary>
	/// The context's pass count can only rise here, never fall: existing 3 with a scene class of 2
	/// keeps 3.
	/// </summary>
	protected virtual void InitializeFilterPasses() {
		trajectoryPasses = PoseSmoother.ClassifyScene(context);
		context.TrajectoryFilterPasses = Math.Max(context.TrajectoryFilterPasses, trajectoryPasses);
	}

	protected override void HideProgress() {
		HideProgress(false);
	}

	public override void Stop() {
		base.Stop();
		if (mocapRunner != null) {
			mocapRunner.Cancel();
		}
		context.Scene.DrawAndPresent();
	}

	protected override void OnStart() {
		ResetTimers();
		context.Evaluations = 0;
		context.EvaluationsPerSecond = 0d;
	}

	protected override void OnStarted() {
		context.ApplyFilterPasses();
		HideProgress();
		context.Scene.DrawAndPresent();
	}

	protected override void Run() {
		UpdateProgress();
		mocapRunner = new CharacterPlayback(context);
		mocapRunner.SendEventsToAll(GetFrames);
		mocapRunner.AddCompleted(OnRunnerCompleted);
		mocapRunner.Start();
	}

	protected virtual IEnumerable<PoseOptimizerBase> GetFrames() {
		return PoseSmoother.EnumeratePoseSources(context);
	}

	/// <summary>
	/// Pose i goes to CharacterMocaps[i], and a null pose leaves that character's frame untouched.
	/// KeyPose1 and KeyPose2 get separate clones so editing one can't change the other, and
	/// KeyPose3 is cleared.
	/// </summary>
	protected virtual void ApplyPoses() {
		Pose3D[] poses = mocapRunner.GetRootPoses();
		int i;
		for (i = 0; i < poses.Length; i++) {
			if (poses[i] == null) continue;

			PoseStore store = context.CharacterMocaps[i].CurrentFrameData();
			Pose3D pose3D = poses[i].Clone();
			store.KeyPose2 = pose3D;
			store.KeyPose3 = null;
			store.KeyPose1 = poses[i].Clone();
		}
	}

	/// <summary>
	/// The handler unsubscribes first. The progress hooks run only when not paused and a later
	/// frame exists: frame 8 of 10 continues, since 9 &lt; 10. mocapRunner is cleared before
	/// advancing, so a later Stop doesn't cancel a finished runner.
	/// </summary>
	void OnRunnerCompleted(object sender, EventArgs e) {
		mocapRunner.RemoveCompleted(OnRunnerCompleted);
		context.Evaluations = mocapRunner.GetTotalWeight();
		context.EvaluationsPerSecond = mocapRunner.GetAverageRate();
		ApplyPoses();
		if (!IsPaused() && context.CurrentFrame + 1 < context.FramesCount) {
			OnProgress(5);
			OnBeforeStep();
		}
		if (IsPaused()) {
			context.AutoSaveProject();
		}
		mocapRunner = null;
		OnStepCompleted();
		AdvanceFrame();
	}

	protected virtual void OnStepCompleted() {
		if (!IsPaused()) {
			RefreshIfNeeded(false);
			return;
		}
		context.AutoSaveProject();
	}

	protected virtual void OnBeforeStep() {
	}

	protected virtual void OnProgress(int step) {
	}
}
