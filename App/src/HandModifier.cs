/// <summary>
/// Adds a pose penalty to each candidate's fitness and supplies no output texture. For each pose's
/// KeyPose1 it adds Weight times the ShortestAngleTo value between the chest rotation and the
/// selected character's T-pose chest rotation. When spine tracking is FLEXIBLE_SPINE, it also adds
/// three times Weight times a term that is nonzero only when the middle spine and the averaged
/// shins point to opposite sides along Z. Rotations are looked up by each bone's GetDepth value.
/// </summary>
public sealed class HandModifier : DeformerBase {
    public HandModifier(SessionSnapshot snapshot) : base(snapshot) {
    }
    public override SharpDX.Toolkit.Graphics.Texture2DBase GetOutputTexture() {
        return null;
    }
    public override void Evaluate(PoseStore[] poses, double[] fitness) {
        for (int i = 0; i < poses.Length; i++) {
            // Adds to the existing value, so terms from other evaluators are kept; fitness must be
            // at least as long as poses.
            fitness[i] += ComputePenalty(poses[i].KeyPose1);
        }
    }
    private double ComputePenalty(evveTix.CharacterAnimation.Pose3D pose) {
        double penalty = 0d;
        penalty += Weight * ComputeBoneDeviation(GetSession().GetSelectedCharacter().Chest, pose);
        if (GetSession().GetTrackingOptions().SpineOptions == evveTix.MotionCapture.SpineTrackingOptions.FLEXIBLE_SPINE) {
            penalty += 3d * Weight * ComputeSpineFlip(pose);
        }
        return penalty;
    }
    private double ComputeBoneDeviation(evveTix.CharacterAnimation.Bone3D bone, evveTix.CharacterAnimation.Pose3D pose) {
        SharpDX.Quaternion rotation = pose.Rotations[bone.GetDepth()];
        return QuaternionMath.ShortestAngleTo(rotation, GetSession().GetSelectedCharacter().TPose.Rotations[bone.GetDepth()]);
    }
    private double ComputeSpineFlip(evveTix.CharacterAnimation.Pose3D pose) {
        SharpDX.Vector3 legDirection, spineDirection;
        double penalty;
        SharpDX.Vector3 leftShin = SharpDX.Vector3.Transform(GetSession().GetSelectedCharacter().LShin.Offset, pose.Rotations[GetSession().GetSelectedCharacter().LThigh.GetDepth()]);
        SharpDX.Vector3 rightShin = SharpDX.Vector3.Transform(GetSession().GetSelectedCharacter().RShin.Offset, pose.Rotations[GetSession().GetSelectedCharacter().RThigh.GetDepth()]);
        legDirection = 0.5f * (leftShin + rightShin);
        legDirection.Normalize();
        spineDirection = SharpDX.Vector3.Transform(SharpDX.Vector3.UnitY, pose.Rotations[GetSession().GetSelectedCharacter().MiddleSpine.GetDepth()]);
        penalty = 0d;
        // Opposite Z signs count as a flip; e.g. spine Z 0.3 and leg Z -0.2 give 0.5, while equal
        // signs give 0.
        if (spineDirection.Z * legDirection.Z < 0f) {
            penalty = System.Math.Abs(spineDirection.Z - legDirection.Z);
        }
        return penalty;
    }
}
