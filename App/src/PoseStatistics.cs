using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using brideRo;
using static brideRo.PoseModel;
using evveTix.CharacterAnimation;
using SharpDX;
using Vector3 = SharpDX.Vector3;

// Анализатор ошибок. Считает расстояние от точек мокапа до точек виртуальной модели,
// а так же их среднее и стандартное отклонение.
public sealed class PoseStatistics
{
    private evveTix.CharacterAnimation.Character3D character;

    private PoseRetargeter2 retargeter;

    public PoseStatistics(evveTix.CharacterAnimation.Character3D character)
    {
        this.character = character;
        retargeter = new PoseRetargeter2();

        // One sample list per mocap joint index from the bone pairs; a duplicate mocap index in
        // the pairs would make Add throw.
        data = new Dictionary<int, List<Vector3>>(); 

        foreach(var x in retargeter.bonePairs)
        {
            data.Add(x.Item1, new List<Vector3>()); 
        }
    }

    Dictionary<int, List<Vector3>> data;

    /// <summary>
    /// Frames whose mocap pelvis is more than 0.33 away from the fitted hip are skipped entirely,
    /// so one bad fit adds no sample to any joint; a joint whose frame cannot be built gets no sample.
    /// </summary>
    public void AddSample(PoseData3 mc, Pose3D ik)
    {
        if(mc == null || ik == null)
            return;

        var absIk = character.ToAbsolutePose(ik);
        var ik2 = absIk.Select(x => VectorConversions.ToNumericsVector3(x.TranslationVector)).ToArray();

        if ((mc.JointPositionsM[BodyNvar34.JointIndicies.Pelvis] - ik2[MocapCharacter.JointIndicies.Hip]).Length() > 0.33)
            return;

        foreach (var x in retargeter.bonePairs)
        {
            System.Numerics.Vector3 pr, fwd, right, up;
            if (!PoseRetargeter2.TryGetJointFrame(x.Item1, mc, out pr, out fwd, out up, out right))
                continue;

            var d = GetDistance(x.Item1, x.Item2, mc, ik2);
            data[x.Item1].Add(d);
        }
    }
    
    /// <summary>
    /// Returns, per mocap joint, the mean and standard deviation of the offset in that joint's
    /// local frame. A joint with no samples yields a zero mean and zero deviation, because both
    /// loops are skipped.
    /// </summary>
    public Dictionary<int, Tuple<Vector3, Vector3>> ComputeStatistics()
    {
        var meansAndStds = new Dictionary<int, Tuple<Vector3, Vector3>>();

        foreach(var x in data.Keys)
        {
            var list = data[x];
            Vector3 mean = Vector3.Zero;
            Vector3 std = Vector3.Zero;

            for(int i=0; i< list.Count; i++)
            {
                mean += ((list[i]) / list.Count);
            }

            for (int i = 0; i < list.Count; i++)
            {
                // Per-component population variance (divided by N, not N-1); the square root below
                // turns it into a per-axis standard deviation.
                std += Vector3.Multiply((list[i] - mean), (list[i] - mean)) / list.Count;
            }

            std = new Vector3((float)Math.Sqrt(std.X), (float)Math.Sqrt(std.Y), (float)Math.Sqrt(std.Z));

            meansAndStds.Add(x, Tuple.Create(mean, std));
        }

        return meansAndStds;
    }

    /// <summary>
    /// Expresses the fitted joint's offset from the mocap joint in the mocap joint frame, as
    /// (forward, up, right). If no frame can be built, the invalid-vector marker is returned.
    /// </summary>
    private Vector3 GetDistance(int mocapIndex, int characterIndex, PoseData3 mc, System.Numerics.Vector3[] ik)
    {
        System.Numerics.Vector3 pr, fwd, right, up;
        bool suc = PoseRetargeter2.TryGetJointFrame(mocapIndex, mc, out pr, out fwd, out up, out right);

        if (suc)
        {
            var d = ik[characterIndex] - pr;

            return new Vector3(
                System.Numerics.Vector3.Dot(d, fwd), 
                System.Numerics.Vector3.Dot(d, up), 
                System.Numerics.Vector3.Dot(d, right));
        }
        
        return VectorConversions.ToSharpDXVector3(NumericsExtensions.InvalidVector3);
    }

    public void EnumerateStatistics()
    {
        foreach (var x in ComputeStatistics())
        {
        }
    }
}
