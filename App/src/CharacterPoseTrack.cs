using System;
using System.Linq;
using cytaRia;
using evveTix.CharacterAnimation;

/// <summary>
/// Goes through the characters of a session one by one and refines their poses
/// </summary>
internal sealed class CharacterPoseTrack : AnimationPlayerBase2 {
    private PoseFilterDefaults poseFilter;
    private CharacterSetupState poseSampler;
    private SkinDeformPass skinPass;
    private int characterIndex;

    public CharacterPoseTrack(MotionCaptureSession session) : base(session) {
        // The filter, the sampler, the skin pass and the timeline all share the first content
        // manager of the scene.
        poseFilter = new PoseFilterDefaults(session.Scene.ContentManagers[0]);
        poseSampler = new CharacterSetupState(session.Scene.ContentManagers[0]);

        poseFilter.setup = this.SceneController;
        poseSampler.setup = this.SceneController;

        skinPass = new SkinDeformPass(session.Scene.ContentManagers[0], this.SceneController, 32);
        Timeline = new ParticleSimulator(session.Scene.ContentManagers[0], 32, 39, null);
    }

    public override void Initialize2() {
        base.Initialize2();
        skinPass.Attach(this.SceneController);
    }

    public void RefreshScene() {

        JitterRemover.SmoothProjectOnUi(context, false);

        Timeline.Reset();

        SceneController.LoadFromSession(context.Scene);

        poseFilter.SetGeneration(false, poseFilter.GenerationSize);
        poseFilter.Initialize(context.Scene);

        poseSampler.SetGeneration(false, poseSampler.GenerationSize);
        poseSampler.Initialize(context.Scene);
    }

    protected override void ResetTrack() {
        // Forces at least one filter pass, so the region of interest is always scheduled even when
        // the setting is zero or negative.
        context.TrajectoryFilterPasses = Math.Max(context.TrajectoryFilterPasses, 1);

        ScheduleFrames(context.Project.RegionOfInterest.BeginFrame, context.Project.RegionOfInterest.EndFrame, context.TrajectoryFilterPasses);
    }

    protected override void Run() {
        UpdateProgress();

        // Characters are processed in order from index 0. FlushRenderingFlags advances the
        // index and restarts until CharacterCount is reached.
        characterIndex = 0;

        StartBulkMatchingFrame();
    }

    private void StartBulkMatchingFrame() {
        // Two wrappers are queued per character: the filter (summary) step first, then the sampler
        // (example) step, which reads the filter's pose.
        var summaryWrapper = new ActionWrapper(poseFilter, skinPass, new Action(SubmitSummaryQuery)) { GenerationSize = 32 };
        summaryWrapper.SetIndex(poseFilter.GetMaxIterations());
        this.Timeline.Assign(summaryWrapper, null);

        var exampleWrapper = new ActionWrapper(poseSampler, skinPass, new Action(SubmitExampleQuery)) { GenerationSize = 32 };
        exampleWrapper.SetIndex(poseSampler.GetMaxIterations());
        this.Timeline.Assign(exampleWrapper, null);

        ProcessBatch();
    }

    protected override void FlushRenderingFlags() {
        characterIndex = characterIndex + 1;

        // The base finish and the constraint store run only once, after the last character.
        if (characterIndex < context.CharacterCount) {
            StartBulkMatchingFrame();
            return;
        }

        base.FlushRenderingFlags();

        context.Scene.CostFunctionOptions.SetActive(false);
    }

    protected override void ApplyPose(PoseStore store, Pose3D e) {
        // Separate clones keep KeyPose1 and KeyPose3 from sharing one pose instance.
        store.KeyPose3 = e.Clone();
        store.KeyPose1 = e.Clone();
    }

    protected override Pose3D ReadPose() {
        // Falls back to the sampler's pose while the timeline has nothing queued.
        if (this.Timeline.GetFirst() == null) {
            return poseSampler.GetPose();
        }
        else {
            return ((SkeletonRenderer)this.Timeline.GetFirst().GetRoot()).GetPose();
        }
    }

    protected override string Caption { get {
        return "Showing up the character";
    } }

    public override void Dispose() {
        DisposableHelper.SafeDispose(new object[] { poseFilter, poseSampler, skinPass });
        base.Dispose();
    }

    private void SubmitSummaryQuery() {
        this.SceneController.LoadFromScene(this.context, this.characterIndex);
        this.skinPass.Prepare(this.SceneController, 32);

        this.skinPass.SetSource(poseFilter);

        this.poseFilter.Initialize(this.context.Scene);
    }

    private void SubmitExampleQuery() {

        var maxPose = this.poseFilter.GetPose();

        // Seeds the selected character's KeyPose1 with the filter result before the sampler's
        // relations are rebuilt.
        this.poseSampler.setup.GetCharacterFrames()[this.SceneController.SelectedCharacterIndex].KeyPose1 = maxPose;

        this.poseSampler.Initialize(context.Scene);
        this.skinPass.Prepare(this.SceneController, 32);

        this.skinPass.SetSource(poseSampler);
    }
}
