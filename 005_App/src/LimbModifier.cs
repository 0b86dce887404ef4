using SharpDX.Toolkit.Graphics;

/// <summary>
/// The self-collision stage of the pose-fitting stack: adds each pose's collision cost between the
/// selected character's colliding bone pairs (Character3D.GetCostOfCollision), scaled by Weight.
/// Costs at or below the threshold count as no collision; PoseSampler applies the same rule to its
/// GPU results.
/// </summary>
public sealed class LimbModifier : DeformerBase
{
    public double Threshold;

    public LimbModifier(SessionSnapshot snapshot) : base(snapshot)
    {
    }

    public override Texture2DBase __nd1cdee437f6d6205d121e7ba()
    {
        return null;
    }

    public override void __n97a15d36eaa8a24037494097(PoseStore[] poses, double[] values)
    {
        evveTix.CharacterAnimation.Character3D character = ork().GetSelectedCharacter();
        for (int i = 0; i < poses.Length; i++)
        {
            values[i] += Weight * ApplyThreshold(character.GetCostOfCollision(character.ToAbsolutePose(poses[i].KeyPose1)), Threshold);
        }
    }

    public static double ApplyThreshold(float value, double threshold)
    {
        return value > threshold ? value : 0d;
    }
}
