/*
 * Writes a skeleton and its animation to a text file. Initialize calls Export, which sizes the
 * per-bone angle history, rescales the scale factor and picks a root joint. It then writes a
 * header, the recursive joint hierarchy, an animation header and one block of values per pose. The
 * hierarchy pass and the frame pass walk from the same root in the same child order, so values in
 * each frame line up with the joints written in the hierarchy. Rotations become Euler angles
 * through the resource kind, and previousAngles carries each slot's last angles across frames.
 */
using System;
using System.Globalization;
using System.IO;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using SharpDX;

internal sealed class BvhExporter
    : ResourceDescriptorBase
{
    /// <summary>
    /// Last Euler angles written for each slot. The rotation WriteValue compares against them to
    /// choose among equivalent angle sets, then overwrites them. Export allocates the array fresh,
    /// so each export starts from default angles.
    /// </summary>
    private Angles[] previousAngles;
    public override void Initialize(string path, PlaybackState state)
    {
        Export(path, state);
    }
    /// <summary>
    /// Axis labels come in index order 2, 1, 0, the same order the rotation WriteValue emits angle
    /// components.
    /// </summary>
    private string GetChannelOrder()
    {
        return System.String.Format(@"{0} {1} {2}", GetResourceKind().GetAxisLabel(2), GetResourceKind().GetAxisLabel(1), GetResourceKind().GetAxisLabel(0));
    }
    private string GetRotationOrderName()
    {
        return @"eEulerXYZ";
    }
    /// <summary>
    /// Order matters here: previousAngles must exist before any frame is written, and the scale
    /// factor must be divided first because both the hierarchy and the frames read it. Each call
    /// divides the current factor again.
    /// </summary>
    private void Export(string path, PlaybackState state)
    {
        previousAngles = new Angles[state.GetSession().Bones.Count];
        SetScaleFactor(GetScaleFactor()/EndorphinCharacterBuilder.node_scale);
        var root = FindRoot(state.GetSession());
        using (var writer = new StreamWriter(path))
        {
            writer.WriteLine("FBX");
            // Whether a point list exists decides if the root bone also receives the
            // rotation-order property in the hierarchy.
            WriteHierarchy(root, 0, state.GetPoints() != null, writer);
            writer.WriteLine("Animations");
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture.NumberFormat,"  FPS {0}", state.GetPoses().Count));
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture.NumberFormat,"  Duration Seconds {0}", state.GetFrameInterval().TotalSeconds));
            // Points, when present, are indexed by the same frame number as poses, so that list
            // must be at least as long as the pose list.
            for (int frame = 0; frame < state.GetPoses().Count; frame++)
            {
                WriteFrame(root, state.GetPoses()[frame], state.GetPoints() != null ? state.GetPoints()[frame] : null, writer);
                writer.WriteLine(String.Empty);
            }
        }
    }
    /// <summary>
    /// Starts from skeleton.RootBone and replaces it with any bone that has no parent and has
    /// children. If several bones qualify, the last one in Bones wins; if none do, RootBone is
    /// returned unchanged.
    /// </summary>
    private SkeletonJoint FindRoot(Skeleton skeleton)
    {
        var root = skeleton.RootBone;
        for (int index = 0; index < skeleton.Bones.Count; index++)
        {
            if (skeleton.Bones[index].Parent == null && skeleton.Bones[index].Children.Count > 0)
            {
                root = skeleton.Bones[index];
            }
        }
        return (root);
    }
    private void WriteHierarchy(SkeletonJoint joint, int depth, bool hasPoints, TextWriter writer)
    {
        string indent = String.Empty;
        int level;
        // One tab per depth level; for example, depth 2 yields two tabs.
        for (level = 0; level < depth; level++)
        {
            indent += @"	";
        }
        // A visible joint is written only as a null node, and its children are not visited.
        if (joint.IsVisible)
        {
            WriteNullNode(writer, indent, GetScaleFactor()*joint.LocalTranslation);
            return;
        }
        string name = joint.Name;
        // Spaces and tabs in the name become underscores, so "Left Arm" is written as "Left_Arm".
        name = name.Replace(' ', '_');
        name = name.Replace('\t', '_');
        writer.Write(indent);
        if (object.ReferenceEquals(joint, joint.Character.RootBone))
        {
            writer.Write(@"FbxLimbNode: ");
        }else{
            writer.Write(@"FbxNode: ");
        }
        writer.WriteLine("\"{0}\"", name);
        writer.Write(indent);
        writer.WriteLine(@"{");
        writer.Write(indent);
        WriteTranslation(GetScaleFactor()*joint.LocalTranslation, writer);
        writer.Write(indent);
        // Only the end effector, or the root bone when points exist, gets the rotation-order name
        // in its property line.
        if (object.ReferenceEquals(joint, joint.Character.EndEffector) || (hasPoints && object.ReferenceEquals(joint, joint.Character.RootBone)))
        {
            writer.Write(@"Properties70{P:"+GetRotationOrderName()+@",""Lcl, Rotation"",""Lcl, Rotation"","""",""A"",");
        }else{
            writer.Write(@"Properties70{P:""Lcl, Rotation"",""Lcl, Rotation"","""",""A"",");
        }
        writer.WriteLine(GetChannelOrder());
        foreach (SkeletonJoint child in joint.Children)
        {
            WriteHierarchy(child, depth+1, hasPoints, writer);
        }
        // A leaf joint gets an extra null node one level deeper, placed at the joint's own scaled
        // local translation.
        if (joint.Children.Count == 0)
        {
            WriteNullNode(writer, indent+@"	", GetScaleFactor()*joint.LocalTranslation);
        }
        writer.Write(indent);
        writer.WriteLine(@"}");
    }
    private void WriteNullNode(TextWriter writer, string indent, SharpDX.Vector3 translation)
    {
        writer.Write(indent);
        writer.WriteLine(@"FbxNull: ""3DsMax DmyID""");
        writer.Write(indent);
        writer.WriteLine(@"{");
        writer.Write(indent);
        WriteTranslation(translation, writer);
        writer.Write(indent);
        writer.WriteLine(@"}");
    }
    private void WriteTranslation(SharpDX.Vector3 translation, TextWriter writer)
    {
        writer.Write(@"	Properties70{ P:""Lcl Rotation"",""Lcl Rotation"","""",""A"","); 
        WriteValue(translation, writer);
        writer.WriteLine(String.Empty);
    }
    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator. The doubled brace is a format escape
    /// for one closing brace, so (1, 2.5, 0) is written as "1,2.5,0},".
    /// </summary>
    private void WriteValue(SharpDX.Vector3 vector, TextWriter writer)
    {
        writer.Write(string.Format(CultureInfo.InvariantCulture.NumberFormat,"{0},"+@"{1},{2}"+"}},"+@""+@""+@"", vector.X, vector.Y, vector.Z));
    }
    /// <summary>
    /// Converts the quaternion to angles, lets the order pick the equivalent set closest to the
    /// stored angles for boneIndex, and stores the result for the next frame. Components are then
    /// written in index order 2, 1, 0, each followed by a comma.
    /// </summary>
    private void WriteValue(SharpDX.Quaternion rotation, int boneIndex, TextWriter writer)
    {
        Angles angles;
        GetResourceKind().FromQuaternion(ref rotation, out angles);
        EulerOrder order = GetResourceKind();
        order.ChooseEquivalent(ref angles, ref previousAngles[boneIndex]);
        previousAngles[boneIndex] = angles;
        writer.Write(String.Format(CultureInfo.InvariantCulture.NumberFormat,"{0},"+@"{1},"+@"{2},"+@""+@"", GetResourceKind().GetAngleDegrees(ref angles, 2), GetResourceKind().GetAngleDegrees(ref angles, 1), GetResourceKind().GetAngleDegrees(ref angles, 0)));
    }
    /// <summary>
    /// Walks joints depth-first in the same order as WriteHierarchy, but a visible joint cuts off
    /// its whole subtree. The end effector writes the pose translation. Otherwise the root bone
    /// writes the frame's point when one is given. Every written joint then writes a rotation
    /// indexed by its depth.
    /// </summary>
    private void WriteFrame(SkeletonJoint joint, Pose3D pose, SharpDX.Vector3? point, TextWriter writer)
    {
        if (!joint.IsVisible)
        {
            if (object.ReferenceEquals(joint, joint.Character.EndEffector))
            {
                WriteValue(GetScaleFactor() * pose.Translation, writer);
            }
            else if (object.ReferenceEquals(joint, joint.Character.RootBone) && point.HasValue)
            {
                WriteValue(GetScaleFactor() * point.Value, writer);
            }
            WriteValue(pose.Rotations[joint.GetDepth()], joint.GetDepth(), writer);
            foreach (SkeletonJoint child in joint.Children)
            {
                WriteFrame(child, pose, point, writer);
            }
        }
    }
}
