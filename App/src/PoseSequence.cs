/*
 * Keeps pose data for 32 players in two flat buffers: ChannelCount doubles and SampleCount()
 * quaternions per player. Render slices each player's values, fills a clone of the selected pose
 * through FillSample, and writes its rotations plus the root translation into that player's
 * 66-slot block. GetRange copies one block, and ExtractPose turns block 0 back into a Pose3D.
 */
using System;
using SharpDX;
using evveTix.CharacterAnimation;

public class PoseSequence : ArmAndShinJointConstraint, IArrayBuffer<Quaternion>, IDoubleArrayProvider, AnimationLayer
{
    double[]				m_aPoseData;
    Quaternion[]			m_aJointOrientations;
    private int MaxPlayers	= 32;

    public PoseSequence()
    {
        _DeriveFromPose(new double[ChannelCount * 32]);
        _DeriveFromOrientationSkeleton(new Quaternion[SampleCount() * 32]);
    }

    public static int ChannelCount = 26;

    public int ValueCount()
    {
        return GetFeatureCount();
    }

    public int SampleCount()
    {
        return 66;
    }

    public double[] GetDoubleValues()
    {
        return m_aPoseData;
    }

    private void _DeriveFromPose(double[] aPoseData)
    {
        m_aPoseData = aPoseData;
    }

    public Quaternion[] GetAll()
    {
        return m_aJointOrientations;
    }
    private void _DeriveFromOrientationSkeleton(Quaternion[] aJointOrientations)
    {
        m_aJointOrientations = aJointOrientations;
    }
    public void Render()
    {
        double[] relativePoseData = new double[ValueCount()];
        PoseStore kinemetics = new PoseStore();
        kinemetics.KeyPose1 = setup.GetSelectedPose().Clone();

        for (int p = 0; p < MaxPlayers; ++p)
        {
            // Player p's values start at p * ValueCount(); with 26 values, p = 2 copies indices 52
            // to 77.
            Array.Copy(GetDoubleValues(), p * ValueCount(), relativePoseData, 0, ValueCount());
            FillSample(relativePoseData, kinemetics);

            Array.Copy(
                kinemetics.KeyPose1.Rotations, 0,
                GetAll(), SampleCount() * p, kinemetics.KeyPose1.Rotations.Length);
            // Slot 65, the last of the block, holds the root translation in X, Y, Z with W set to
            // 1.
            GetAll()[SampleCount() * p + 65] = new Quaternion(kinemetics.KeyPose1.Translation.X, kinemetics.KeyPose1.Translation.Y, kinemetics.KeyPose1.Translation.Z, 1.0f);
        }
    }
    public Quaternion[] GetRange(int k)
    {
        Quaternion[] orientations = new Quaternion[SampleCount()];
        Array.Copy(GetAll(), k * SampleCount(), orientations, 0, SampleCount());
        return orientations;
    }
    public Pose3D ExtractPose()
    {
        Quaternion[] orientations = GetRange(0);
        Pose3D pose = setup.GetSelectedPose().Clone();
        // The translation is read from the slot right after the rotations, which matches Render's
        // slot 65 only for poses with 65 rotations.
        Quaternion translation = orientations[pose.Rotations.Length];

        pose.Translation.X = translation.X;
        pose.Translation.Y = translation.Y;
        pose.Translation.Z = translation.Z;

        Array.Copy(orientations, pose.Rotations, pose.Rotations.Length);

        OnPoseApplied(pose);
        return pose;
    }
    public void ApplyTo(CharacterViewport viewport)
    {
        Initialize(viewport);
    }
}
