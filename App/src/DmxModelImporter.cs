/*
 * Loads a DMX model stream into a skeleton rig that holds one reference pose. The stream is read
 * into a reference resolver, and files without a skeleton are rejected. The bone position and
 * orientation values are then overwritten with the first keyframe of the first clip's channels.
 * After that the joint hierarchy is built depth-first, and each bone's orientation is collected in
 * bone order. Those orientations become the single pose, which is stored as the rig's reference
 * pose, its current pose and each joint's axis rotation. BuildClip maps a character onto the
 * finished rig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;
using evveTix.CharacterAnimation.ImportExport.ValveDMX.Model;
using SharpDX;
using SharpDX.Toolkit.Graphics;

internal sealed class DmxModelImporter : AnimationClipBase
{
    /// <summary>
    /// Kept after the reader is disposed, because every later lookup (skeleton check, first-frame
    /// patching, model root) reads through it.
    /// </summary>
    private DmxReferenceResolver resolver;
    private DmeModelRoot modelRoot;
    /// <summary>
    /// Filled in the same order that bones are added to the rig, so index i matches Bones[i]; the
    /// pose loop in Load depends on that match.
    /// </summary>
    private List<Quaternion> boneOrientations;
    private GraphicsDevice device;
    private string filePath;

    public override void Load(string path, GraphicsDevice graphicsDevice) {
        filePath = Path.GetFullPath(path);
        base.Load(path, graphicsDevice);
    }

    public override void Load(Stream stream, GraphicsDevice graphicsDevice) {
        using (DmxReader reader = DmxReader.Open(stream)) {
            device = graphicsDevice;
            resolver = new DmxReferenceResolver(reader);
        }
        // Checked before anything is built, so a file without a skeleton throws
        // FileFormatException and leaves the rig unset.
        if (!DmeModelRoot.HasSkeleton(resolver)) {
            throw new FileFormatException(ResourceStrings4.GetString(-194540790));
        }
        // Must run before the model root is constructed, so the root built next reads the patched
        // first-frame values instead of the stored ones.
        ApplyFirstFrameValues(resolver);
        modelRoot = new DmeModelRoot(resolver);
        SetRig(new Skeleton());
        BuildSkeleton();
        List<Pose3D> poses = new List<Pose3D>();
        Pose3D pose = new Pose3D(GetRig().Bones.Count);
        for (int i = 0; i < GetRig().Bones.Count; i++) {
            Quaternion orientation = boneOrientations[i];
            orientation.Normalize();
            pose.Rotations[i] = orientation;
        }
        pose.Rotations[0].Normalize();
        // The pose translation is the local translation of the first walked skeleton child, which
        // became the root bone.
        pose.Translation = GetRig().RootBone.LocalTranslation;
        poses.Add(pose);
        // RefPose and CurrentPose each come from a separate Clone call of the one pose.
        GetRig().RefPose = poses[0].Clone();
        for (int i = 0; i < GetRig().Bones.Count; i++) {
            GetRig().Bones[i].Joint.SetAxisRotation(GetRig().RefPose.Rotations[i]);
        }
        GetRig().CurrentPose = poses[0].Clone();
        SetPoses(poses.ToArray());
    }

    private void BuildSkeleton() {
        boneOrientations = new List<Quaternion>();
        // Only the skeleton's first child is walked, so other top-level children are never added;
        // the first bone added becomes the root.
        AddBone(null, modelRoot.skeleton.children[0]);
        GetRig().RootBone = GetRig().Bones[0];
        GetRig().Label = modelRoot.skeleton.name;
    }

    private void AddBones(SkeletonJoint parent, DmeDag[] dags) {
        for (int i = 0; i < dags.Length; i++) {
            AddBone(parent, dags[i]);
        }
    }

    /// <summary>
    /// Pre-order walk: a joint is added before its children. For example, root A with children B
    /// (which has child C) and D yields Bones A=0, B=1, C=2, D=3.
    /// </summary>
    private void AddBone(SkeletonJoint parent, DmeDag dag) {
        SkeletonJoint joint = new SkeletonJoint(GetRig(), dag.name);
        joint.LocalTranslation = dag.transform.position;
        boneOrientations.Add(dag.transform.orientation);
        GetRig().AddBone(joint);
        if (parent != null) {
            parent.AddChild(joint);
        }
        AddBones(joint, dag.children);
    }

    public override MotionRetargeter BuildClip(Character3D character) {
        MotionRetargeter retargeter = MappingFactory.CreateChainMapping(character, GetRig());
        retargeter.XmlNamespace = ResourceStrings4.GetString(-194540742);
        retargeter.LegScale = 0.7f;
        retargeter.enableShoulderAdjust = true;
        return retargeter;
    }

    /// <summary>
    /// Follows two subkeys from the first root value to an array of clips, then takes the channel
    /// array of clip 0. It returns quietly if either array is missing. Each channel whose target
    /// element has the expected type string and whose first layer has at least one key time gets
    /// its first value copied into the target's position or orientation slot.
    /// </summary>
    private void ApplyFirstFrameValues(DmxReferenceResolver referenceResolver) {
        DmxValue[] clips = referenceResolver.RootValues[0].GetSubKeyOrStub(ResourceStrings4.GetString(-194540748)).GetSubKeyOrStub(ResourceStrings4.GetString(-194540712)).Value as DmxValue[];
        if (clips == null) {
            return;
        }
        DmxValue[] channels = clips[0].GetSubKeyOrStub(ResourceStrings4.GetString(-194540695)).Value as DmxValue[];
        if (channels == null) {
            return;
        }
        for (int i = 0; i < channels.Length; i++) {
            DmxValue channel = null;
            DmxValue target = null;
            // A channel entry may be an element reference, which is resolved to its object, or an
            // inline value.
            if (channels[i].Value is DmxElementRef) {
                channel = (channels[i].Value as DmxElementRef).Object;
            } else if (channels[i] != null) {
                channel = channels[i];
            }
            DmxValue targetElement = channel.SubKeys[ResourceStrings4.GetString(-194540680)];
            if (targetElement.Value is DmxElementRef) {
                target = (targetElement.Value as DmxElementRef).Object;
            }
            if (target != null && target.TypeString == ResourceStrings4.GetString(-194540664)) {
                DmxValue[] layers = channel.SubKeys[ResourceStrings4.GetString(-194540645)].SubKeys[ResourceStrings4.GetString(-194540651)].Value as DmxValue[];
                TimeSpan[] times = layers[0].SubKeys[ResourceStrings4.GetString(-194540638)].Value as TimeSpan[];
                if (times != null && times.Length != 0) {
                    object values = layers[0].SubKeys[ResourceStrings4.GetString(-194540610)].Value;
                    string attribute = channel.SubKeys[ResourceStrings4.GetString(-194540597)].Value as string;
                    // The attribute name picks the slot. Position values are read as Vector3[] and
                    // orientation values as Quaternion[], and only index 0 is used.
                    if (attribute == ResourceStrings4.GetString(-194541402)) {
                        DmxValue position = target.SubKeys[ResourceStrings4.GetString(-194541402)];
                        Vector3[] positions = values as Vector3[];
                        position.Value = positions[0];
                    } else if (attribute == ResourceStrings4.GetString(-194541387)) {
                        DmxValue orientation = target.SubKeys[ResourceStrings4.GetString(-194541387)];
                        Quaternion[] orientations = values as Quaternion[];
                        orientation.Value = orientations[0];
                    }
                }
            }
        }
    }
}
