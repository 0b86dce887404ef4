internal sealed class PoseSequenceValidator : RegionOfInterestEvaluation {
	public PoseSequenceValidator(MotionCaptureSession dataset)
		: base(dataset) {
		dataset.TrajectoryFilterPasses = 1;
		// A single non-depth camera gets 5 nearby-frame passes; other setups get 2.
		filterPasses = ((dataset.Scene.Cameras.Count == 1 && !dataset.Scene.IsDepthVideo) ? 5 : 2);
		// Every frame in the region of interest needs a pose for every item in acsz before
		// refinement starts; the range includes EndFrame.
		for (int i = dataset.Project.RegionOfInterest.BeginFrame; i <= dataset.Project.RegionOfInterest.EndFrame; i++) {
			for (int j = 0; j < dataset.Project.GetCharacters().Length; j++) {
				if (dataset.Project.GetCharacters()[j].Frames[i].KeyPose2 == null) {
					throw new System.Exception(ResourceStrings4.GetString(-194620868));
				}
			}
		}
	}

	protected override string Caption { get {
		return ResourceStrings4.GetString(-194561525);
	} }

	protected override void OnStart() {
		base.OnStart();
	}

	protected override void Run() {
		base.Run();
	}

	protected override System.Collections.Generic.IEnumerable<PoseOptimizerBase> CreateFrameSequence() {
		return PoseSmoother.EnumerateDepthSources(context);
	}

	protected override void ApplyTrajectoryFilter() {
	}

	protected override void EvaluateRange(int sortKey) {
		base.EvaluateRange(filterPasses);
	}
}
