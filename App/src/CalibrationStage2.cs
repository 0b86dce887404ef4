internal sealed class CalibrationStage2 : PlaybackStage
{
	private readonly ProjectSession session;

	public CalibrationStage2(MotionCaptureSession session) : base(session, true)
	{
		this.session = new ProjectSession(session);
		// The session's frame chain (depth lookups, blob detection) ends in its handlers; the next
		// frame starts from there.
		this.session.AddHandler((sender, e) => AdvanceFrame());
	}

	protected override string Caption
	{ get {
		return ResourceStrings4.GetString(-194613897);
	} }

	/// <summary>
	/// Calibration frames are created lazily, so the session has storage before the first frame
	/// runs.
	/// </summary>
	protected override void OnStart()
	{
		ResetTimers();
		context.KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
		if (context.Project.GetCalibrationFrames() == null)
			context.Project.InitCalibrationFrames();
	}

	protected override void Run()
	{
		UpdateProgress();
		session.Execute();
	}

	/// <summary>
	/// The session is disposed only after the base completion has run, and Stop still calls it.
	/// </summary>
	protected override void OnStarted()
	{
		context.Scene.DrawAndPresent();
		base.OnStarted();
		cytaRia.DisposableHelper.SafeDispose(session);
	}

	public override void Stop()
	{
		base.Stop();
		session.Stop();
		context.KinectBoardCalibrationStatistics = CalibrationSummary.Empty;
		context.Scene.DrawAndPresent();
	}
}
