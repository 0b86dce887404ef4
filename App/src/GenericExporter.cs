using System;
using System.Collections.Generic;
using System.IO;
using evveTix.CharacterAnimation;
using evveTix.EulerAngles;
using SharpDX;

/// <summary>
/// Writes an FBX file through the native scene: the skeleton as a node tree under the scene root
/// (rest translations and rotations, the Euler order as each node's rotation order) and the poses
/// as one clip with a node animation per bone.
/// </summary>
internal sealed class GenericExporter : ResourceDescriptorBase
{
    private SceneNode[] nodes;

    public override void Initialize(string path, PlaybackState state)
    {
        Skeleton skeleton = state.GetSession();
        IReadOnlyList<Pose3D> poses = state.GetPoses();
        // The importer multiplies by node_scale, so the file holds the translations divided by it.
        float scale = GetScaleFactor() / EndorphinCharacterBuilder.node_scale;
        nodes = new SceneNode[skeleton.Bones.Count];
        try
        {
            using (SceneDocument document = new SceneDocument())
            {
                // The scene's frame rate; the importer reads the frame duration back as its
                // reciprocal.
                document.SetScale(1d / state.GetFrameInterval().TotalSeconds);
                using (SceneNode root = document.RootNode)
                {
                    root.GetChildren().Add(CreateNode(skeleton, skeleton.RootBone, scale));
                }
                using (NativeHandle clip = new NativeHandle(poses.Count))
                {
                    clip.Name = Path.GetFileNameWithoutExtension(path);
                    NativeItemList tracks = clip.OpenView();
                    foreach (SkeletonJoint bone in skeleton.Bones)
                    {
                        using (MarkerHandle track = new MarkerHandle(nodes[bone.GetDepth()]))
                        {
                            WriteTrack(track, bone, state, scale);
                            tracks.Add(track);
                        }
                    }
                    document.GetCursor().Add(clip);
                }
                document.SaveFile(path);
            }
        }
        finally
        {
            foreach (SceneNode node in nodes)
            {
                node?.Dispose();
            }
        }
    }

    /// <summary>
    /// Depth-first, parent before children; nodes[i] is the node of the bone whose depth is i.
    /// </summary>
    private SceneNode CreateNode(Skeleton skeleton, SkeletonJoint bone, float scale)
    {
        SceneNode node = new SceneNode();
        nodes[bone.GetDepth()] = node;
        node.Name = bone.Name;
        node.GetTransform(out PartRecord record);
        // The importer takes only active nodes as bones.
        record.SetActive(true);
        record.JointInfoC = (bone.LocalTranslation * scale).FromVector3();
        record.ChannelB = skeleton.RefPose.Rotations[bone.GetDepth()].FromQuaternion();
        record.Pivot = (Pivot)Enum.Parse(typeof(Pivot), GetResourceKind().ToString(), true);
        node.SetTransform(record);
        NativeCollection children = node.GetChildren();
        foreach (SkeletonJoint child in bone.Children)
        {
            children.Add(CreateNode(skeleton, child, scale));
        }
        return node;
    }

    /// <summary>
    /// One key per pose: the end effector takes the pose translation, the root the per-frame point
    /// when points exist, other bones keep their rest translation; scales stay one.
    /// </summary>
    private void WriteTrack(MarkerHandle track, SkeletonJoint bone, PlaybackState state, float scale)
    {
        Skeleton skeleton = state.GetSession();
        IReadOnlyList<Pose3D> poses = state.GetPoses();
        Vector3d2[] translations = new Vector3d2[poses.Count];
        Bounds[] rotations = new Bounds[poses.Count];
        Vector3d2[] angles = new Vector3d2[poses.Count];
        Vector3d2[] scales = new Vector3d2[poses.Count];
        Angles previous = new Angles();
        for (int frame = 0; frame < poses.Count; frame++)
        {
            Vector3 translation;
            if (ReferenceEquals(bone, skeleton.EndEffector))
            {
                translation = poses[frame].Translation;
            }
            else if (state.GetPoints() != null && ReferenceEquals(bone, skeleton.RootBone))
            {
                translation = state.GetPoints()[frame];
            }
            else
            {
                translation = bone.LocalTranslation;
            }
            translations[frame] = (translation * scale).FromVector3();
            Quaternion rotation = poses[frame].Rotations[bone.GetDepth()];
            rotations[frame] = rotation.FromQuaternion();
            // Euler angles in degrees in the node's rotation order, each the equivalent nearest
            // to the previous frame's so the curves do not jump.
            GetResourceKind().FromQuaternion(ref rotation, out Angles current);
            GetResourceKind().ChooseEquivalent(ref current, ref previous);
            previous = current;
            angles[frame] = new Vector3d2 { X = current.RXDegrees, Y = current.RYDegrees, Z = current.RZDegrees };
            scales[frame] = new Vector3d2 { X = 1, Y = 1, Z = 1 };
        }
        track.PointChannel().WriteArray(translations, -1);
        track.MarkerChannel().WriteArray(rotations, -1);
        track.LineChannel().WriteArray(angles, -1);
        track.RegionChannel().WriteArray(scales, -1);
    }
}
