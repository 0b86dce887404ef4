using System;
using System.Globalization;
using System.IO;
using SharpDX;

/// <summary>
/// Writes the skeleton hierarchy and per-frame bone poses to a plain text file.
/// </summary>
internal sealed class BoneExporter : ResourceDescriptorBase
{
    public override void Initialize(string path, PlaybackState state)
    {
        SkeletonJoint parent;
        int value;
        Skeleton skeleton = state.GetSession();
        StreamWriter streamWriter = new StreamWriter(path);
        streamWriter.WriteLine("ISPB 6");
        streamWriter.WriteLine("BONE ID PARENT");
        foreach (SkeletonJoint item in skeleton.Bones)
        {
            // A root bone has no parent and is written with parent -1.
            int num = -1;
            if ((parent = item.Parent) != null)
            {
                num = parent.GetDepth();
            }
            // Each bone line is "id name parent", where ids come from GetDepth.
            streamWriter.WriteLine("{0} {1} {2}", item.GetDepth(), DecodeName(item.Name), num);
        }
        streamWriter.WriteLine("END");
        evveTix.EulerAngles.Angles[] array = new evveTix.EulerAngles.Angles[skeleton.Bones.Count];
        evveTix.EulerAngles.Angles angles;
        EulerOrder eulerOrder = EulerOrder.Xyz;
        streamWriter.WriteLine("FRAME ID ");
        for (value = 0; value < state.GetPoses().Count; value++)
        {
            streamWriter.WriteLine("POSE FOR FRAME {0}", value);
            for (int i = 0; i < skeleton.Bones.Count; i++)
            {
                // Each pose line starts with the bone's id, as the "BONE ID" header announces.
                streamWriter.Write("BONE {0} ", skeleton.Bones[i].GetDepth());
                Vector3 vector;
                // The end-effector bone takes the pose translation; the root takes the per-frame
                // point when points exist; other bones keep their rest translation.
                if (skeleton.Bones[i].GetDepth() == skeleton.EndEffector.GetDepth())
                {
                    vector = state.GetPoses()[value].Translation;
                }
                else if (state.GetPoints() != null && skeleton.Bones[i].GetDepth() == skeleton.RootBone.GetDepth())
                {
                    vector = state.GetPoints()[value];
                }
                else
                {
                    vector = skeleton.Bones[i].LocalTranslation;
                }
                eulerOrder.FromQuaternion(ref state.GetPoses()[value].Rotations[i], out angles);
                vector *= GetScaleFactor();
                // Picks the Euler triple closest to the bone's previous-frame angles so rotations
                // stay continuous across frames.
                eulerOrder.ChooseEquivalent(ref angles, ref array[i]);
                array[i] = angles;
                // Invariant culture keeps the decimal point a dot, e.g. X1.250 Y0.000 Z-3.500.
                streamWriter.Write(string.Format(CultureInfo.InvariantCulture.NumberFormat, "X{0:0.000} Y{1:0.000} Z{2:0.000}", vector.X, vector.Y, vector.Z));
                streamWriter.WriteLine(string.Format(CultureInfo.InvariantCulture.NumberFormat, "X{0:0.000} Y{1:0.000} Z{2:0.000}", angles.RX, angles.RY, angles.RZ));
            }
        }
        streamWriter.WriteLine("END");
        streamWriter.Close();
    }

    private static string? DecodeName(string? name)
    {
        string? text = name;
        if (text == null)
        {
            return null;
        }
        string? text2 = name;
        // Turns the XML apostrophe entity back into a plain apostrophe.
        return text2.Replace("&#39;", "'");
    }
}
