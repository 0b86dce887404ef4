/*
 * Maps a flat parameter vector onto a character pose: up to three scaled root translations come
 * first, then the rotation parameters of each joint limit in the order the limits were added. The
 * constructor and AddJointConstraint grow the count that GetConstraintCount reports in step with
 * what ApplyMotion reads. So p must hold at least that many values, laid out in the same order.
 */
using App.Views;
using evveTix.CharacterAnimation;
using SharpDX;
using System.Collections.Generic;

public sealed class CharacterPoseApplier
{
    private Character3D character;
    private Pose3D defaultPose;
    private int parameterCount;
    private double tHorrizontal;
    private double tVertical;
    private double tZ;
    private List<SkeletonJointLimit> jointLimits = new List<SkeletonJointLimit>();

    public CharacterPoseApplier( Character3D sd, Pose3D model, double tH, double tV, double tZ )
    {
        this.character = sd;
        this.tHorrizontal = tH;
        this.tVertical = tV;
        this.tZ = tZ;
        parameterCount = 0;
        // An axis counts only when its scale is positive; zero or negative disables it.
        // ApplyMotion uses the same test, so the indices stay aligned.
        if (tH > 0d) parameterCount++;
        if (tV > 0d) parameterCount++;
        if (tZ > 0d) parameterCount++;
        defaultPose = model.Clone();
    }

    public Character3D GetCharacter()
    {
        return this.character;
    }

    public Pose3D GetPose()
    {
        return this.defaultPose;
    }

    public int GetConstraintCount()
    {
        return this.parameterCount;
    }

    public void AddJointConstraint( Bone3D bone, float k, float kMinK, float kMaxK, JointLimits.JointLimitsType jointLimitsType )
    {
        SkeletonJointLimit item = new SkeletonJointLimit( character, bone, k, kMinK, kMaxK, jointLimitsType );
        this.jointLimits.Add( item );
        // Grows the count by the limit's limited axes; ApplyMotion passes its running index on to
        // this limit's ReadRotation.
        this.parameterCount += item.CountLimitedAxes();
    }

    /// <summary>
    /// Adds offsets to pose in place instead of setting values, so the result depends on the pose
    /// passed in. For example, tH = 0.5 and p[0] = 2 move X by 1.
    /// </summary>
    public void ApplyMotion( double[] p, Pose3D pose )
    {
        int index = 0;
        if (tHorrizontal > 0d)
        {
            pose.Translation.X += Scale( p[index], this.tHorrizontal );
            index++;
        }
        if (tVertical > 0d)
        {
            pose.Translation.Y += Scale( p[index], this.tVertical );
            index++;
        }
        if (tZ > 0d)
        {
            pose.Translation.Z += Scale( p[index], this.tZ );
            index++;
        }

        foreach (var v in this.jointLimits)
        {
            // index is passed by ref, so each limit reads on from where the previous one stopped.
            Quaternion quaternion = v.ReadRotation( p, ref index );
            int bone = v.GetBoneIndex();
            // Pre-multiplies the limit's rotation onto the bone's current rotation.
            pose.Rotations[bone] = quaternion * pose.Rotations[bone];
        }
    }

    public Matrix[] GetAbsolutePose( Pose3D p )
    {
        return GetCharacter().ToAbsolutePose( p );
    }

    /// <summary>
    /// Scales parameter p by pr and converts it to float
    /// </summary>
    public static float Scale( double p, double pr )
    {
        p *= pr;
        return (float)p;
    }
}
