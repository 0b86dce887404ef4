/*
 * Builds a tree of gaussian spheres that approximates a Character3D body and returns it as
 * ExpansionLevels. BuildCharacter drives the pipeline. Per-bone gaussians are made from collision
 * capsules and limb lengths, then adjusted by the static _matching tables. In the full-body layout
 * FittingHacks reshapes them into rings and arcs. They are then scaled by bone scale and moved by
 * the T-pose translations. The per-bone arrays in _avatarData are wrapped as leaf
 * GaussianTreeNodes and merged into bounding groups, either by fixed index slices or by ring
 * blocks, and the last level is colored from an ActorAppearance.
 */
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.Collision;
using evveTix.CharacterAnimation.Tracking;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed partial class GaussianBodyBuilder : ICharacterBuilder {
    /// <summary>
    /// Chooses between the ring-based full-body layout and the sliced layout. The constructor sets
    /// it to true. PrepareCharacterData, CreateCapsuleGaussians, ApplyGaussianMatchingSegmentation
    /// and BuildCharacter all read it, so it must be set before BuildCharacter to affect that
    /// build.
    /// </summary>
    private bool _fullBody;
    /// <summary>
    /// Actor of the latest BuildCharacter call. It is not reset afterwards, so the Recolor callback
    /// keeps resolving bones on this actor.
    /// </summary>
    private Character3D _actor;
    /// <summary>
    /// Per-bone gaussian arrays keyed by bone.GetDepth(), the same key that indexes _tpose. Every
    /// build step replaces or edits entries in place, and BuildCharacter clears the dictionary when
    /// it finishes.
    /// </summary>
    private readonly Dictionary<int, GaussianObject[]> _avatarData = new Dictionary<int, GaussianObject[]>();
    /// <summary>
    /// Leaf nodes made from _avatarData after scaling and translation, with the same keys. They
    /// exist only while BuildCharacter builds the groups.
    /// </summary>
    private Dictionary<int, List<GaussianTreeNode>> _avatar;
    /// <summary>
    /// Absolute T-pose transform of every bone, indexed by bone.GetDepth(). GetBoundingBox reads it
    /// for every leaf, so it must be filled before any group is made.
    /// </summary>
    private Matrix[] _tpose;
    /// <summary>
    /// Filled only by PrintStats.
    /// </summary>
    private int _totalGaussianObjects;
    private float _averageGaussianRadius;
    /// <summary>
    /// Values handed out through the ShapeDelta Weight field, which ends up in AddWeight: 3, 1, 3,
    /// 0.5 and 2. Table entries that set no Weight leave AddWeight at 0.
    /// </summary>
    private static float UpperCloth = 3.0f, ShoesCloth = 1.0f, PantsCloth = 3.0f, LongSleeveCloth = .5f, ShirtCloth = 2.0f;
    /// <summary>
    /// Shape corrections keyed by bone name and then by gaussian index in that bone's array.
    /// ApplyGaussianMatchingSegmentation applies entry k to gaussian k, so each bone's array must
    /// hold at least as many gaussians as its highest index plus one. The chest table, for example,
    /// needs 18.
    /// </summary>
    private static Dictionary<string, Dictionary<int, ShapeDelta>> _matching;

    /// <summary>
    /// Defaults to the full-body layout.
    /// </summary>
    public GaussianBodyBuilder():base() {
        SetFullBody(true);
    }

    /// <summary>
    /// Fills _matching once. Offsets are added to positions before ScaleAvatarData and
    /// TransformAvatarData run, so they are scaled with the position and then moved by the bone's
    /// T-pose translation. The thigh, shin and toe tables of the two sides differ in the sign of X.
    /// </summary>
    static GaussianBodyBuilder() {
        _matching = new Dictionary<string, Dictionary<int, ShapeDelta>>();
        var root = new Dictionary<int, ShapeDelta>();
        root[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.04f), Scale = 1f };
        root[1] = new ShapeDelta { Offset = new Vector3(0.05f, 0f, 0.03f), Scale = 1f };
        root[2] = new ShapeDelta { Offset = new Vector3(-0.05f, 0f, 0.03f), Scale = 1f };
        root[3] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.02f), Scale = 1f };
        root[4] = new ShapeDelta { Offset = new Vector3(0.05f, 0f, 0.02f), Scale = 1f };
        root[5] = new ShapeDelta { Offset = new Vector3(-0.05f, 0f, 0.02f), Scale = 1f };
        _matching.Add(BoneNames.LookupKey01, root);

        var lowerSpine = new Dictionary<int, ShapeDelta>();
        lowerSpine[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.04f), Scale = 1f };
        lowerSpine[1] = new ShapeDelta { Offset = new Vector3(0.05f, 0f, 0.02f), Scale = 1f };
        lowerSpine[2] = new ShapeDelta { Offset = new Vector3(-0.05f, 0f, 0.02f), Scale = 1f };
        lowerSpine[3] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.02f), Scale = 1f };
        lowerSpine[4] = new ShapeDelta { Offset = new Vector3(0.05f, 0f, 0.03f), Scale = 1f };
        lowerSpine[5] = new ShapeDelta { Offset = new Vector3(-0.05f, 0f, 0.03f), Scale = 1f };
        _matching.Add(BoneNames.LookupKey02, lowerSpine);

        var middleSpine = new Dictionary<int, ShapeDelta>();
        middleSpine[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.04f), Scale = 1f };
        middleSpine[1] = new ShapeDelta { Offset = new Vector3(0.04f, 0f, 0.02f), Scale = 1f };
        middleSpine[2] = new ShapeDelta { Offset = new Vector3(-0.04f, 0f, 0.02f), Scale = 1f };
        middleSpine[3] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.02f), Scale = 1f };
        middleSpine[4] = new ShapeDelta { Offset = new Vector3(0.05f, 0f, 0.03f), Scale = 1f };
        middleSpine[5] = new ShapeDelta { Offset = new Vector3(-0.05f, 0f, 0.03f), Scale = 1f };
        _matching.Add(BoneNames.LookupKey03, middleSpine);

        var chest = new Dictionary<int, ShapeDelta>();
        chest[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.035f), Scale = 1f };
        chest[1] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0f), Scale = 1f };
        chest[2] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.03f), Scale = 1f };
        chest[3] = new ShapeDelta { Offset = new Vector3(0.04f, 0f, 0.025f), Scale = 1f };
        chest[4] = new ShapeDelta { Offset = new Vector3(0.055f, 0f, -0.01f), Scale = 1f };
        chest[5] = new ShapeDelta { Offset = new Vector3(0.045f, 0f, 0.02f), Scale = 1f };
        chest[6] = new ShapeDelta { Offset = new Vector3(-0.04f, 0f, 0.025f), Scale = 1f };
        chest[7] = new ShapeDelta { Offset = new Vector3(-0.055f, 0f, -0.01f), Scale = 1f };
        chest[8] = new ShapeDelta { Offset = new Vector3(-0.045f, 0f, 0.02f), Scale = 1f };
        chest[9] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.047f), Scale = 1f };
        chest[10] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.02f), Scale = 1f };
        chest[11] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.025f), Scale = 1f };
        chest[12] = new ShapeDelta { Offset = new Vector3(0.04f, 0f, 0.047f), Scale = 1f };
        chest[13] = new ShapeDelta { Offset = new Vector3(0.055f, 0f, 0.02f), Scale = 1f };
        chest[14] = new ShapeDelta { Offset = new Vector3(0.045f, 0f, 0.025f), Scale = 1f };
        chest[15] = new ShapeDelta { Offset = new Vector3(-0.04f, 0f, 0.047f), Scale = 1f };
        chest[16] = new ShapeDelta { Offset = new Vector3(-0.055f, 0f, 0.02f), Scale = 1f };
        chest[17] = new ShapeDelta { Offset = new Vector3(-0.045f, 0f, 0.025f), Scale = 1f };
        _matching.Add(BoneNames.LookupKey04, chest);

        var rightThigh = new Dictionary<int, ShapeDelta>();
        // Six entries: when CreateLimbGaussians builds this bone it puts an extra gaussian at
        // index 0 ahead of its five evenly spaced ones.
        rightThigh[0] = new ShapeDelta { Offset = new Vector3(-0.0f, 0f, -0.01f), Scale = 1.2f, Weight = LongSleeveCloth };
        rightThigh[1] = new ShapeDelta { Offset = new Vector3(-0.0f, -0.02f, 0.04f), Scale = 1.2f, Weight = LongSleeveCloth };
        rightThigh[2] = new ShapeDelta { Offset = new Vector3(-0.008f, -0.035f, 0.008f), Scale = 1.5f, Weight = LongSleeveCloth };
        rightThigh[3] = new ShapeDelta { Offset = new Vector3(-0.006f, -0.05f, 0.006f), Scale = 1.4f, Weight = LongSleeveCloth };
        rightThigh[4] = new ShapeDelta { Offset = new Vector3(-0.004f, -0.065f, 0.004f), Scale = 1.3f, Weight = LongSleeveCloth };
        rightThigh[5] = new ShapeDelta { Offset = new Vector3(-0.002f, -0.08f, 0f), Scale = 1.2f, Weight = LongSleeveCloth };
        _matching.Add(BoneNames.LookupKey19, rightThigh);

        var rightShin = new Dictionary<int, ShapeDelta>();
        rightShin[0] = new ShapeDelta { Offset = new Vector3(-0.004f, -0.08f, -0.01f), Scale = 1.02f, Weight = LongSleeveCloth };
        rightShin[1] = new ShapeDelta { Offset = new Vector3(-0.004f, -0.08f, -0.01f), Scale = 1.01f, Weight = LongSleeveCloth };
        rightShin[2] = new ShapeDelta { Offset = new Vector3(-0.004f, -0.08f, -0.01f), Scale = 1f, Weight = LongSleeveCloth };
        rightShin[3] = new ShapeDelta { Offset = new Vector3(-0.004f, -0.08f, -0.01f), Scale = 1f, Weight = LongSleeveCloth };
        rightShin[4] = new ShapeDelta { Offset = new Vector3(-0.004f, -0.08f, -0.01f), Scale = 1f, Weight = LongSleeveCloth };
        _matching.Add(BoneNames.LookupKey20, rightShin);

        var rightFoot = new Dictionary<int, ShapeDelta>();
        rightFoot[0] = new ShapeDelta { Offset = new Vector3(0.01f, -0.002f, -0.007f), Scale = 0.8f, Weight = UpperCloth };
        rightFoot[1] = new ShapeDelta { Offset = new Vector3(0.01f, 0.005f, 0f), Scale = 1.1f, Weight = UpperCloth };
        rightFoot[2] = new ShapeDelta { Offset = new Vector3(-0.01f, -0.002f, -0.007f), Scale = 0.8f, Weight = UpperCloth };
        rightFoot[3] = new ShapeDelta { Offset = new Vector3(-0.01f, 0.005f, 0f), Scale = 1.1f, Weight = UpperCloth };
        _matching.Add(BoneNames.LookupKey21, rightFoot);

        var rightToe = new Dictionary<int, ShapeDelta>();
        rightToe[0] = new ShapeDelta { Offset = new Vector3(-0.02f, 0.0055f, 0.03f), Scale = 1.3f, Weight = UpperCloth };
        rightToe[1] = new ShapeDelta { Offset = new Vector3(0f, 0.0035f, -0.01f), Scale = 1.1f, Weight = UpperCloth };
        rightToe[2] = new ShapeDelta { Offset = new Vector3(0.02f, 0.0055f, -0.00175f), Scale = 1.3f, Weight = UpperCloth };
        _matching.Add(BoneNames.LookupKey22, rightToe);

        var leftThigh = new Dictionary<int, ShapeDelta>();
        // Same six-entry layout as the right thigh, with X mirrored.
        leftThigh[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, -0.01f), Scale = 1.2f, Weight = LongSleeveCloth };
        leftThigh[1] = new ShapeDelta { Offset = new Vector3(0f, -0.02f, 0.04f), Scale = 1.2f, Weight = LongSleeveCloth };
        leftThigh[2] = new ShapeDelta { Offset = new Vector3(0.008f, -0.035f, 0.008f), Scale = 1.5f, Weight = LongSleeveCloth };
        leftThigh[3] = new ShapeDelta { Offset = new Vector3(0.006f, -0.05f, 0.006f), Scale = 1.4f, Weight = LongSleeveCloth };
        leftThigh[4] = new ShapeDelta { Offset = new Vector3(0.004f, -0.065f, 0.004f), Scale = 1.3f, Weight = LongSleeveCloth };
        leftThigh[5] = new ShapeDelta { Offset = new Vector3(0.002f, -0.08f, 0f), Scale = 1.2f, Weight = LongSleeveCloth };
        _matching.Add(BoneNames.LookupKey15, leftThigh);

        var leftShin = new Dictionary<int, ShapeDelta>();
        leftShin[0] = new ShapeDelta { Offset = new Vector3(0.004f, -0.08f, -0.01f), Scale = 1.02f, Weight = LongSleeveCloth };
        leftShin[1] = new ShapeDelta { Offset = new Vector3(0.004f, -0.08f, -0.01f), Scale = 1.01f, Weight = LongSleeveCloth };
        leftShin[2] = new ShapeDelta { Offset = new Vector3(0.004f, -0.08f, -0.01f), Scale = 1f, Weight = LongSleeveCloth };
        leftShin[3] = new ShapeDelta { Offset = new Vector3(0.004f, -0.08f, -0.01f), Scale = 1f, Weight = LongSleeveCloth };
        leftShin[4] = new ShapeDelta { Offset = new Vector3(0.004f, -0.08f, -0.01f), Scale = 1f, Weight = LongSleeveCloth };
        _matching.Add(BoneNames.LookupKey16, leftShin);

        var leftFoot = new Dictionary<int, ShapeDelta>();
        leftFoot[0] = new ShapeDelta { Offset = new Vector3(0.01f, -0.002f, -0.007f), Scale = 0.8f, Weight = UpperCloth };
        leftFoot[1] = new ShapeDelta { Offset = new Vector3(0.01f, 0.005f, 0f), Scale = 1.1f, Weight = UpperCloth };
        leftFoot[2] = new ShapeDelta { Offset = new Vector3(-0.01f, -0.002f, -0.007f), Scale = 0.8f, Weight = UpperCloth };
        leftFoot[3] = new ShapeDelta { Offset = new Vector3(-0.01f, 0.005f, 0f), Scale = 1.1f, Weight = UpperCloth };
        _matching.Add(BoneNames.LookupKey17, leftFoot);

        var leftToe = new Dictionary<int, ShapeDelta>();
        leftToe[0] = new ShapeDelta { Offset = new Vector3(0.02f, 0.0055f, 0.03f), Scale = 1.3f, Weight = UpperCloth };
        leftToe[1] = new ShapeDelta { Offset = new Vector3(0f, 0.0035f, -0.01f), Scale = 1.1f, Weight = UpperCloth };
        leftToe[2] = new ShapeDelta { Offset = new Vector3(-0.02f, 0.0055f, -0.00175f), Scale = 1.3f, Weight = UpperCloth };
        _matching.Add(BoneNames.LookupKey18, leftToe);

        var rightClavicle = new Dictionary<int, ShapeDelta>();
        // The single clavicle entry. In the full-body layout ReduceClavicle later reads the
        // adjusted index 0 to place its first arcs.
        rightClavicle[0] = new ShapeDelta { Offset = new Vector3(0f, 0.01f, -0.03f), Scale = 1.8f };
        _matching.Add(BoneNames.LookupKey11, rightClavicle);

        var rightShoulder = new Dictionary<int, ShapeDelta>();
        rightShoulder[0] = new ShapeDelta { Offset = new Vector3(0f, -0.015f, 0.005f), Scale = 1.8f, Weight = ShirtCloth };
        rightShoulder[1] = new ShapeDelta { Offset = new Vector3(0f, -0.01f, 0.005f), Scale = 1.4f, Weight = ShirtCloth };
        rightShoulder[2] = new ShapeDelta { Offset = new Vector3(0f, -0.007f, 0.005f), Scale = 1.25f, Weight = ShirtCloth };
        rightShoulder[3] = new ShapeDelta { Offset = new Vector3(0f, -0.005f, 0.005f), Scale = 1.2f, Weight = ShirtCloth };
        rightShoulder[4] = new ShapeDelta { Offset = new Vector3(0f, -0.003f, 0.005f), Scale = 1.15f, Weight = ShirtCloth };
        _matching.Add(BoneNames.LookupKey12, rightShoulder);

        var rightForearm = new Dictionary<int, ShapeDelta>();
        rightForearm[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.005f), Scale = 1.3f, Weight = ShirtCloth };
        rightForearm[1] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.004f), Scale = 1.25f, Weight = ShirtCloth };
        rightForearm[2] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.003f), Scale = 1.15f, Weight = ShirtCloth };
        rightForearm[3] = new ShapeDelta { Offset = new Vector3(0f, -0.003f, 0f), Scale = 1.1f, Weight = ShirtCloth };
        rightForearm[4] = new ShapeDelta { Offset = new Vector3(0f, -0.003f, 0f), Scale = 1f, Weight = ShirtCloth };
        _matching.Add(BoneNames.LookupKey13, rightForearm);

        var rightHand = new Dictionary<int, ShapeDelta>();
        // Hand entries only change AddWeight; a zero offset and unit scale leave position and
        // radius as they are.
        rightHand[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0f), Scale = 1f, Weight = PantsCloth };
        rightHand[1] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0f), Scale = 1f, Weight = PantsCloth };
        rightHand[2] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0f), Scale = 1f, Weight = PantsCloth };
        _matching.Add(BoneNames.LookupKey14, rightHand);

        var leftClavicle = new Dictionary<int, ShapeDelta>();
        leftClavicle[0] = new ShapeDelta { Offset = new Vector3(0f, 0.01f, -0.03f), Scale = 1.8f };
        _matching.Add(BoneNames.LookupKey07, leftClavicle);

        var leftShoulder = new Dictionary<int, ShapeDelta>();
        leftShoulder[0] = new ShapeDelta { Offset = new Vector3(0f, -0.015f, 0f), Scale = 1.8f, Weight = ShirtCloth };
        leftShoulder[1] = new ShapeDelta { Offset = new Vector3(0f, -0.01f, 0f), Scale = 1.4f, Weight = ShirtCloth };
        leftShoulder[2] = new ShapeDelta { Offset = new Vector3(0f, -0.007f, 0f), Scale = 1.25f, Weight = ShirtCloth };
        leftShoulder[3] = new ShapeDelta { Offset = new Vector3(0f, -0.005f, 0f), Scale = 1.2f, Weight = ShirtCloth };
        leftShoulder[4] = new ShapeDelta { Offset = new Vector3(0f, -0.003f, 0f), Scale = 1.15f, Weight = ShirtCloth };
        _matching.Add(BoneNames.LookupKey08, leftShoulder);

        var leftForearm = new Dictionary<int, ShapeDelta>();
        leftForearm[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.005f), Scale = 1.3f, Weight = ShirtCloth };
        leftForearm[1] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.004f), Scale = 1.25f, Weight = ShirtCloth };
        leftForearm[2] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0.003f), Scale = 1.15f, Weight = ShirtCloth };
        leftForearm[3] = new ShapeDelta { Offset = new Vector3(0f, -0.003f, 0f), Scale = 1.1f, Weight = ShirtCloth };
        leftForearm[4] = new ShapeDelta { Offset = new Vector3(0f, -0.003f, 0f), Scale = 1f, Weight = ShirtCloth };
        _matching.Add(BoneNames.LookupKey09, leftForearm);

        var leftHand = new Dictionary<int, ShapeDelta>();
        leftHand[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0f), Scale = 1f, Weight = PantsCloth };
        leftHand[1] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0f), Scale = 1f, Weight = PantsCloth };
        leftHand[2] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0f), Scale = 1f, Weight = PantsCloth };
        _matching.Add(BoneNames.LookupKey10, leftHand);

        var neck = new Dictionary<int, ShapeDelta>();
        neck[0] = new ShapeDelta { Offset = new Vector3(0f, 0.015f, 0.005f), Scale = 1.35f, Weight = ShoesCloth };
        _matching.Add(BoneNames.LookupKey05, neck);

        var head = new Dictionary<int, ShapeDelta>();
        // ReduceHead builds its two ring stacks around head indices 0 and 1, so these two entries
        // move both stacks.
        head[0] = new ShapeDelta { Offset = new Vector3(0f, 0f, 0f), Scale = 1.2f, Weight = ShoesCloth };
        head[1] = new ShapeDelta { Offset = new Vector3(0f, -0.02f, -0.01f), Scale = 1.2f, Weight = ShoesCloth };
        _matching.Add(BoneNames.LookupKey06, head);
    }

    public bool IsFullBody() {
        return _fullBody;
    }

    /// <summary>
    /// Takes effect on the next BuildCharacter call.
    /// </summary>
    public void SetFullBody(bool value) {
        _fullBody = value;
    }

    /// <summary>
    /// Runs the whole pipeline for one actor and returns the tree; app supplies colors only.
    /// Gaussians are created and shaped first. _tpose is captured next. ScaleAvatarData and
    /// TransformAvatarData then move the gaussians, and only after that are they wrapped and
    /// merged, since merging reads _tpose. All work goes through instance fields, so calls on one
    /// instance must not overlap.
    /// </summary>
    public ExpansionLevels BuildCharacter(Character3D actor, ActorAppearance app) {
        _actor = actor;
        PrepareCharacterData();
        _tpose = new Matrix[actor.Bones.Count];
        // Provides the translations for TransformAvatarData and the matrices for every bounding
        // box.
        actor.CopyAbsoluteBoneTransformsTo(actor.TPose, _tpose);
        ScaleAvatarData();
        TransformAvatarData();
        // Each gaussian becomes a leaf node tagged with its bone key and with no children.
        // RecolorActor later matches nodes by that key.
        _avatar = _avatarData.ToDictionary(ft => ft.Key , ft=>ft.Value.Select(a => new GaussianTreeNode(a, ft.Key, null)).ToList());
        // The full-body variant is an iterator whose body runs only when enumerated and reads
        // _avatar. It must therefore be enumerated before _avatar is set to null below. Recolor is
        // passed as a callback that reruns RecolorActor on given levels.
        var levels = new ExpansionLevels(IsFullBody() ? CreateAvatarGaussianObjectsIter() : CreateAvatarGaussianObjects(), Recolor);
        RecolorActor(app, levels);
        // Working data is dropped so the next build starts from an empty _avatarData.
        _avatar = null;
        _avatarData.Clear();
        return levels;
    }

    /// <summary>
    /// Creates the raw gaussians per bone. Capsule gaussians are built first and limb gaussians
    /// second, so limb root and hinge bones with children end up with the evenly spaced limb
    /// gaussians. Matching runs before FittingHacks because its indices refer to this raw layout,
    /// and the reshaping reads the matched positions and radii.
    /// </summary>
    private void PrepareCharacterData() {
        foreach (var bone in _actor.Bones) {
            // Bones keyed like the root get no capsule gaussians. In the full-body layout
            // ReduceBody later builds the root array from the thighs.
            if (bone.GetDepth() == _actor.Root.GetDepth()) {
                continue;
            }
            CreateCapsuleGaussians(bone);
        }
        foreach (BoneLimitSolver limb in _actor.Limbs) {
            CreateLimbGaussians(limb.GetRootBone());
            CreateLimbGaussians(limb.GetHingeBone());
        }
        ApplyGaussianMatchingSegmentation();
        if (IsFullBody()) {
            FittingHacks();
        }
    }

    /// <summary>
    /// Calls to this method compile only when DEBUG is defined. Sum gives 0 for no data, but
    /// Average throws InvalidOperationException when there are no gaussians at all.
    /// </summary>
    [Conditional("DEBUG")]
    private void PrintStats() {
        _totalGaussianObjects = _avatarData.Values.Sum(ft => ft.Length);
        _averageGaussianRadius = _avatarData.Values.SelectMany(a => a).Average(a => a.Radius);
    }

    /// <summary>
    /// Replaces the raw full-body gaussians with rings and arcs, and the order of steps matters.
    /// ReduceBody reads thigh index 1 before ReduceLegData discards thigh indices 0 and 1.
    /// ReduceClavicle rebuilds the clavicle arrays before MakeShouldersWider appends shoulder rings
    /// to them. MakeShouldersWider expects the shoulders to be 12-gaussian ring blocks already.
    /// </summary>
    private void FittingHacks() {
        // Both arcs turn a gaussian into two rings of six. The factor sets how far apart the rings
        // sit along the direction, as a fraction of half the source radius.
        Action<GaussianObject, Vector3, List<GaussianObject>> narrowArc = (g, dir, l) => PopulateCircle(g, dir, l, 0.65f, 1f);
        Action<GaussianObject, Vector3, List<GaussianObject>> wideArc = (g, dir, l) => PopulateCircle(g, dir, l, 0.75f, 1f);
        ReduceBody();
        // The direction becomes the ring normal and the axis the two rings are shifted along: ±X
        // for the arms, -Y for the shins.
        CreateCylinderData(_actor.LShoulder, Vector3.UnitX, narrowArc, 0);
        CreateCylinderData(_actor.LForearm, Vector3.UnitX, narrowArc, 0);
        CreateCylinderData(_actor.RShoulder, -Vector3.UnitX, narrowArc, 0);
        CreateCylinderData(_actor.RForearm, -Vector3.UnitX, narrowArc, 0);
        ReduceLegData(true);
        CreateCylinderData(_actor.LShin, -Vector3.UnitY, wideArc, 0);
        ReduceLegData(false);
        CreateCylinderData(_actor.RShin, -Vector3.UnitY, wideArc, 0);
        ReduceNeck();
        ReduceHead();
        ReduceClavicle(true);
        ReduceClavicle(false);
        // Each spine and chest gaussian becomes four cap gaussians.
        MoveSpineData(_actor.LowerSpine);
        MoveSpineData(_actor.MiddleSpine);
        MoveSpineData(_actor.Chest);
        MakeShouldersWider();
    }

    /// <summary>
    /// Multiplies every radius of one bone's gaussians. It throws KeyNotFoundException when the
    /// bone has no entry.
    /// </summary>
    private void ScaleGaussianObject(Bone3D bone, float scale) {
        var targetGaussians = _avatarData[bone.GetDepth()];
        for (var i = 0; i < targetGaussians.Length; i++) {
            targetGaussians[i].Radius = targetGaussians[i].Radius * scale;
        }
    }

    /// <summary>
    /// Rebuilds the head as six rings of 12 with Vector3.UnitY as ring normal, 72 gaussians in all,
    /// from the first two head gaussians. The head array must hold at least two. With addWeight 1.5
    /// and 12 points each gaussian's radius is a quarter of its ring size; a base radius of 0.1
    /// gives gaussians of 0.025 placed 0.075 from the ring center. The three rings around index 0
    /// step down and shrink.
    /// </summary>
    private void ReduceHead() {
        var newHeadData = new List<GaussianObject>();
        var headDataBase = _avatarData[_actor.Head.GetDepth()];
        var baseData = headDataBase[0];
        {
            // upper
            CreateRingData(baseData.Position + Vector3.UnitY * 0.1f * baseData.Radius, baseData.Radius, Vector3.UnitY, newHeadData, 12, 1.5f);
            // middle
            CreateRingData(baseData.Position - Vector3.UnitY * 0.25f * baseData.Radius, baseData.Radius * 0.85f, Vector3.UnitY, newHeadData, 12, 1.5f);
            // lower
            CreateRingData(baseData.Position - Vector3.UnitY * 0.5f * baseData.Radius, baseData.Radius * 0.65f, Vector3.UnitY, newHeadData, 12, 1.5f);
        }
        {
            // bottom upper
            baseData = headDataBase[1];
            // The three rings around index 1 step upward along +Y and shrink: 1, 0.75 and 0.5 of
            // its radius.
            CreateRingData(baseData.Position + Vector3.UnitY * 0.2f * baseData.Radius, baseData.Radius, Vector3.UnitY, newHeadData, 12, 1.5f);
            // bottom middle
            CreateRingData(baseData.Position + Vector3.UnitY * 0.6f * baseData.Radius, baseData.Radius * 0.75f, Vector3.UnitY, newHeadData, 12, 1.5f);
            // bottom lower
            CreateRingData(baseData.Position + Vector3.UnitY * 0.9f * baseData.Radius, baseData.Radius * 0.5f, Vector3.UnitY, newHeadData, 12, 1.5f);
        }
        _avatarData[_actor.Head.GetDepth()] = newHeadData.ToArray();
    }

    // Replaces the thigh gaussians from the third one on by pairs of rings
    private void ReduceLegData(bool IsLeftLeg) {
        var bone = IsLeftLeg ? _actor.LThigh : _actor.RThigh;
        var legData = new List<GaussianObject>();
        var result = _avatarData[bone.GetDepth()];
        // Indices 0 and 1 are dropped. Each remaining gaussian yields 12, so a six-gaussian thigh
        // becomes 48.
        for (var i = 2; i < result.Length; i++) {
            PopulateCircle(result[i], -Vector3.UnitY, legData, 0.65f, 1f);
        }
        _avatarData[bone.GetDepth()] = legData.ToArray();
    }

    /// <summary>
    /// Rebuilds a clavicle from arcs of a 12-step ring, 30° apart, with Vector3.UnitX as normal.
    /// Index 0 yields two arcs of three, at -90°, -60°, -30° and at 30°, 60°, 90°, which leaves the
    /// 0° slot empty. Every later index yields a seven-gaussian arc from -90° to 90°. For n source
    /// gaussians the new array holds 6 + 7·(n − 1).
    /// </summary>
    private void ReduceClavicle(bool IsLeftClavicle) {
        var clavicle = IsLeftClavicle ? _actor.LClavicle : _actor.RClavicle;
        var clavicleData = new List<GaussianObject>();
        var angleSteps = 12;
        var angleStep = 2 * Math.PI / angleSteps;
        var data = _avatarData[clavicle.GetDepth()];
        var baseData = data[0];
        var baseOffset = baseData.Position;
        baseOffset.Z -= 0.03f;
        // Ring size 1.5R with addWeight 1.5 gives arc gaussians of radius 1.5·1.5R·2/12 = 0.375R.
        CreateRingData(baseOffset, baseData.Radius * 1.5f, Vector3.UnitX, clavicleData, -3 * angleStep, 3, angleSteps, 1.5f);
        CreateRingData(baseOffset, baseData.Radius * 1.5f, Vector3.UnitX, clavicleData, angleStep, 3, angleSteps, 1.5f);
        // Later source positions are pulled toward the bone origin, by 0.6 for index 1 and 0.7
        // beyond. They are also moved back 0.02 in Z, and index 2 a further 0.02.
        for (var i = 1; i < data.Length; i++) {
            baseData = data[i];
            if (i == 1) {
                baseOffset = baseData.Position * 0.6f;
            } else {
                baseOffset = baseData.Position * 0.7f;
            }
            baseOffset.Z -= 0.02f;
            if (i == 2) {
                baseOffset.Z -= 0.02f;
            }
            // addWeight 2 makes each arc gaussian a third of the ring size. For example, index 1
            // with R = 0.05 gives size 0.09 and gaussians of 0.03.
            var bodyScale = (i == 1 ? baseData.Radius * 1.8f : baseData.Radius * 2f);
            CreateRingData(baseOffset, bodyScale, Vector3.UnitX, clavicleData, -3 * angleStep, 7, angleSteps, 2f);
        }
        _avatarData[clavicle.GetDepth()] = clavicleData.ToArray();
    }

    /// <summary>
    /// Keeps only the first neck gaussian and replaces it with two rings of six: one at its center
    /// and one half a radius higher along +Y. Each ring gaussian is a third of the base radius.
    /// </summary>
    private void ReduceNeck() {
        var neckData = new List<GaussianObject>();
        var data = _avatarData[_actor.Neck.GetDepth()];
        var baseData = data[0];
        CreateRingData(baseData.Position, baseData.Radius, Vector3.UnitY, neckData, 6, 1f);
        CreateRingData(baseData.Position + Vector3.UnitY * 0.5f * baseData.Radius, baseData.Radius, Vector3.UnitY, neckData, 6, 1f);
        _avatarData[_actor.Neck.GetDepth()] = neckData.ToArray();
    }

    private void ReduceBody() {
        var bodyData = new List<GaussianObject>();
        // leg crotch
        FillLegs(true, bodyData);
        FillLegs(false, bodyData);
        // The root's earlier gaussians are discarded. Its new array is the 36 arc gaussians from
        // FillLegs, 18 per side with the left side first, which is the layout AddSpineRings
        // slices.
        _avatarData[_actor.Root.GetDepth()] = bodyData.ToArray();
    }
    // circumference of the upper thighs
    private void FillLegs(bool isLeft, List<GaussianObject> legData) {
        var bone = isLeft ? _actor.LThigh : _actor.RThigh;
        // Uses the thigh's second gaussian as it stands after matching; a full ring here has 12
        // steps of 30°.
        var ring = _avatarData[bone.GetDepth()][1];
        var numberOfIterations = 12;
        var angle = 2 * Math.PI / numberOfIterations;
        var offset = bone.DefaultOffset;
        var radScale = ring.Radius * 0.3f;
        var direction = isLeft ? -1.5f : 1.5f;
        // The arc center sits beside the thigh's DefaultOffset, shifted 0.45R in X (negative for
        // left, positive for right) and 0.15R back in Z. For example, R = 0.1 on the left gives
        // offset + (-0.045, 0, -0.015).
        var pos = offset + radScale * new Vector3(direction, 0f, -0.5f);
        // Leg
        CreateRingData(pos, ring.Radius * 1.7f, -Vector3.UnitY, legData, isLeft ? -4 * angle : 2 * angle, 9, numberOfIterations, 1.5f);
        // Y is set, not shifted, so the second arc sits at −0.3R whatever the offset's Y was.
        pos.Y = -ring.Radius * 0.3f;
        CreateRingData(pos, ring.Radius * 1.7f, -Vector3.UnitY, legData, isLeft ? -4 * angle : 2 * angle, 9, numberOfIterations, 1.5f);
    }

    // Replaces the gaussians of a bone, from the given index on, by the gaussians that fillCircle builds around each of them
    private void CreateCylinderData(Bone3D bone, Vector3 mediaDir, Action<GaussianObject, Vector3, List<GaussianObject>> fillCircle, int index) {
        var armData = new List<GaussianObject>();
        var result = _avatarData[bone.GetDepth()];
        // Gaussians before index are discarded, not kept; every call here passes 0.
        for (var i = index; i < result.Length; i++) {
            fillCircle(result[i], mediaDir, armData);
        }
        _avatarData[bone.GetDepth()] = armData.ToArray();
    }

    // Moves the first shoulder gaussians over to the clavicle
    private void MakeShouldersWider() {
        MakeShouldersWider(true);
        MakeShouldersWider(false);
    }

    /// <summary>
    /// The first 12 shoulder gaussians are the two rings CreateCylinderData made from the
    /// shoulder's first gaussian. They are shifted by the shoulder's DefaultOffset and appended to
    /// the clavicle array, so TransformAvatarData moves them by the clavicle's T-pose translation
    /// instead of the shoulder's. The shoulder loses 12 gaussians and the clavicle gains 12.
    /// </summary>
    private void MakeShouldersWider(bool isLeft) {
        var thInRadiansWidthGaussiansOnEachSide = 12;
        var bone = isLeft ? _actor.LShoulder : _actor.RShoulder;
        var clavicle = isLeft ? _actor.LClavicle : _actor.RClavicle;
        var baseData = _avatarData[bone.GetDepth()];
        var baseData2 = _avatarData[clavicle.GetDepth()];
        var shoulder = baseData.Where((g, i) => i < thInRadiansWidthGaussiansOnEachSide).ToArray();
        for (var i = 0; i < shoulder.Length; i++) {
            // Changes the ToArray result that goes to the clavicle; the shoulder keeps only
            // indices 12 and up.
            shoulder[i].Position += bone.DefaultOffset;
        }
        var newClavicle = baseData2.Concat(shoulder);
        var newShoulder = baseData.Where((g, i) => i >= thInRadiansWidthGaussiansOnEachSide);
        _avatarData[bone.GetDepth()] = newShoulder.ToArray();
        _avatarData[clavicle.GetDepth()] = newClavicle.ToArray();
    }

    // Replaces each spine gaussian by four cap gaussians around it
    private void MoveSpineData(Bone3D spine) {
        var newSpineData = new List<GaussianObject>();
        var data = _avatarData[spine.GetDepth()];
        for (var i = 0; i < data.Length; i++) {
            var current = data[i];
            var position = current.Position;
            // Only the spine whose name equals this resource string is raised by 1.5 radii before
            // its caps are built.
            if (spine.Name == ResourceStrings4.GetString(-194554523)) {
                position.Y += current.Radius * 1.5f;
            }
            // Cap orientation follows the gaussian's original position with Y zeroed, even when
            // position was raised.
            CreateCappedCylinderData(position, current.Radius, current.Radius * 1.2f, new Vector3(current.Position.X, 0.0f, current.Position.Z), newSpineData, spine.Children[0].DefaultOffset);
        }
        _avatarData[spine.GetDepth()] = newSpineData.ToArray();
    }

    /// <summary>
    /// One ring of six around the gaussian's center; each new gaussian is a third of the source
    /// radius.
    /// </summary>
    private static void PopulateCircle(GaussianObject gaussian, Vector3 direction, List<GaussianObject> gaussians) {
        var radius = gaussian.Radius;
        CreateRingData(gaussian.Position, radius, direction, gaussians, 6, 1f);
    }

    // Replaces a gaussian by two rings shifted along the direction
    private static void PopulateCircle(GaussianObject gaussian, Vector3 direction, List<GaussianObject> gaussians, float factor, float addWeight) {
        var rotator = direction;
        rotator.Normalize();
        // The ring centers sit ±0.5·factor·R along the normalized direction. Example R = 0.06,
        // factor 0.65: rings at ±0.0195, each new gaussian of radius 0.02 placed 0.04 from the
        // ring center.
        var side = rotator * gaussian.Radius * 0.5f * factor;
        var radius = gaussian.Radius;
        CreateRingData(
            gaussian.Position + side,
            radius, direction, gaussians,
            0.0, 6, 6, 1.0f);
        // The second ring is turned by π/12 so its gaussians do not line up with the first ring's.
        CreateRingData(
            gaussian.Position - side,
            radius, direction, gaussians,
            Math.PI / 12, 6, 6, 1.0f);
    }

    /// <summary>
    /// Full ring: as many gaussians as points, starting at angle 0.
    /// </summary>
    private static void CreateRingData(Vector3 center, float size, Vector3 normal, List<GaussianObject> gaussians, int numOfPointsInEachCircle, float addWeight) {
        CreateRingData(center, size, normal, gaussians, 0.0, numOfPointsInEachCircle, numOfPointsInEachCircle, addWeight);
    }

    /// <summary>
    /// Places numOfGaussians gaussians on a circle of radius size, stepping by
    /// 2π/numOfPointsInEachCircle from rotationOffset. Fewer gaussians than points give an arc. The
    /// unrotated direction (0, cos, sin) lies in the YZ plane, so angle 0 starts along +Y. It is
    /// then turned by the rotation VectorAngles returns for UnitX to normal.
    /// </summary>
    private static void CreateRingData(Vector3 center, float size, Vector3 normal, List<GaussianObject> gaussians, double rotationOffset, int numOfGaussians, int numOfPointsInEachCircle, float addWeight) {
        var angle = 2 * Math.PI / numOfPointsInEachCircle;
        var normalMatrix = Matrix.RotationQuaternion(VectorAngles.RotationBetweenVectors(Vector3.UnitX, normal));
        for (var i = 0; i < numOfGaussians; i++) {
            var data = new GaussianObject {
                Radius = (addWeight * size * 2) / numOfPointsInEachCircle,
            };
            var rad = rotationOffset + (angle * i);
            var delta = Vector3.Transform(new Vector3(0f, (float)Math.Cos(rad), (float)Math.Sin(rad)), normalMatrix);
            var position = new Vector3(delta.X, delta.Y, delta.Z);
            // Each center is pulled in by its own radius, so the outer edge reaches size from the
            // center: 0.1 − 0.025 = 0.075 in the example.
            data.Position = center + position * (size - data.Radius);
            // The normal points outward from the ring center.
            data.Normal = position;
            data.Normal.Normalize();
            gaussians.Add(data);
        }
    }

    /// <summary>
    /// Adds four gaussians of radius 1.5·scale around 0.9·center, at (0, ±size, ±1.5·size) turned
    /// by the rotation from UnitX to offsetuv. In MoveSpineData scale is 1.2R, so R = 0.05 gives
    /// radius 0.09 at offsets ±0.05 and ±0.075.
    /// </summary>
    private static void CreateCappedCylinderData(Vector3 center, float size, float scale, Vector3 offsetuv, List<GaussianObject> gaussians, Vector3 capOffset) {
        var orient = Matrix.RotationQuaternion(VectorAngles.RotationBetweenVectors(Vector3.UnitX, offsetuv));
        CreateCapsDataInDirection(scale * 1.5f, center * 0.9f, size, size * 1.5f, orient, gaussians, Vector3.UnitY);
        CreateCapsDataInDirection(scale * 1.5f, center * 0.9f, size, -size * 1.5f, orient, gaussians, Vector3.UnitY);
        CreateCapsDataInDirection(scale * 1.5f, center * 0.9f, -size, size * 1.5f, orient, gaussians, Vector3.UnitY);
        CreateCapsDataInDirection(scale * 1.5f, center * 0.9f, -size, -size * 1.5f, orient, gaussians, Vector3.UnitY);
    }

    private static void CreateCapsDataInDirection(float radius, Vector3 center, float size, float height, Matrix orient, List<GaussianObject> gaussians, Vector3 normal) {
        var data = new GaussianObject {
            Radius = radius
        };
        var delta = Vector3.Transform(new Vector3(0f, size, height), orient);
        data.Position = new Vector3(center.X + delta.X, center.Y + delta.Y, center.Z + delta.Z);
        // The normal is the new position's horizontal direction with X weighted down, then
        // normalized.
        data.Normal = OffsetNormal(data.Position, normal);
        data.Normal.Normalize();
        gaussians.Add(data);
    }

    /// <summary>
    /// Drops Y and divides X by 3 without normalizing; for example, (0.3, 0.2, 0.1) becomes (0.1,
    /// 0, 0.1).
    /// </summary>
    private static Vector3 OffsetNormal(Vector3 p, Vector3 normal) {
        return new Vector3(p.X / 3, 0f, p.Z);
    }

    // Places evenly spaced gaussians along a limb bone towards its first child
    private void CreateLimbGaussians(Bone3D bone) {
        if (bone.Children != null && bone.Children.Count > 0) {
            var childOffset = bone.Children[0].DefaultOffset;
            // Five gaussians at 0, 1/5 … 4/5 of the child offset, each with radius 0.14 of the
            // offset length. A length of 0.4 gives radius 0.056 at 0, 0.08, 0.16, 0.24 and 0.32.
            var count = 5;
            // These two bone names get an extra gaussian at index 0, placed 0.05 back along -Z.
            // The evenly spaced ones then move to indices 1 to 5, matching the six-entry tables
            // for these names.
            var hasBackGaussian = bone.Name == BoneNames.LookupKey19 || bone.Name == BoneNames.LookupKey15;
            var shift = hasBackGaussian ? 1 : 0;
            var data = new GaussianObject[count + shift];
            if (hasBackGaussian) {
                data[0] = new GaussianObject {
                    Radius = 0.7f * childOffset.Length() / count,
                    Color = Color.Gray,
                    Position = new Vector3(0f, 0f, -0.05f)
                };
            }
            for (var i = 0; i < count; i++) {
                data[i + shift] = new GaussianObject {
                    Radius = 0.7f * childOffset.Length() / count,
                    Color = Color.Gray,
                    Position = childOffset * i / count
                };
            }
            // Replaces whatever CreateCapsuleGaussians stored for this bone; bones without
            // children keep their capsule data.
            _avatarData[bone.GetDepth()] = data;
        }
    }

    // Builds the gaussians of a bone from its collision capsules
    private void CreateCapsuleGaussians(Bone3D bone) {
        // Bones without collision objects get no entry, so TryGetValue lookups skip them and
        // direct indexing throws.
        if (bone.DefaultCollisionObjects != null) {
            var data = new List<GaussianObject>(bone.DefaultCollisionObjects.Count * 2);
            // Every collision object is cast to Capsule by the foreach.
            foreach (Capsule capsule in bone.DefaultCollisionObjects) {
                // Neck capsules only reach the midpoint rule below, and clavicle capsules too
                // unless the full-body layout is on.
                if (bone.GetDepth() != _actor.Neck.GetDepth()) {
                    if (bone.GetDepth() != _actor.LClavicle.GetDepth() && bone.GetDepth() != _actor.RClavicle.GetDepth() || IsFullBody()) {
                        // Capsules taller than their radius get end gaussians: one at P0 with
                        // 1.2R, left out for feet, and one at P1 with 1.3R.
                        if (capsule.Height > capsule.Radius) {
                            if (bone.GetDepth() != _actor.LFoot.GetDepth() && bone.GetDepth() != _actor.RFoot.GetDepth()) {
                                data.Add(new GaussianObject {
                                    Radius = capsule.Radius * 1.2f,
                                    Color = Color.Gray,
                                    Position = capsule.P0
                                });
                            }
                            data.Add(new GaussianObject {
                                Radius = capsule.Radius * 1.3f,
                                Color = Color.Gray,
                                Position = capsule.P1
                            });
                        }
                    }
                }
                // Very tall or very short capsules also get a midpoint gaussian of 1.2R. With R =
                // 0.1, height 0.3 yields P0, P1 and the midpoint, 0.15 only the ends, and 0.05
                // only the midpoint.
                if (capsule.Height > 2f * capsule.Radius || capsule.Height < capsule.Radius) {
                    data.Add(new GaussianObject {
                        Radius = capsule.Radius * 1.2f,
                        Color = Color.Gray,
                        Position = 0.5f * (capsule.P0 + capsule.P1)
                    });
                }
            }
            // The head gets one more gaussian copied from its first, with Y multiplied by 1.8; for
            // example, Y = 0.1 becomes 0.18.
            if (bone.GetDepth() == _actor.Head.GetDepth() && data.Count > 0) {
                var top = data[0];
                var extra = new GaussianObject();
                extra.Position = top.Position;
                extra.Position.Y = top.Position.Y * 1.8f;
                extra.Radius = top.Radius;
                extra.Color = top.Color;
                data.Add(extra);
            }
            // Each gaussian of the bones in this condition is split into a front one, written back
            // in place, and a back one appended after the originals. The first half of the array
            // then holds fronts and the second half backs.
            if (bone.GetDepth() == _actor.Root.GetDepth() || bone.GetDepth() == _actor.LowerSpine.GetDepth() || bone.GetDepth() == _actor.MiddleSpine.GetDepth() || bone.GetDepth() == _actor.Chest.GetDepth()) {
                var count = data.Count;
                for (var i = 0; i < count; i++) {
                    var front = data[i];
                    front.Radius *= 0.7f;
                    var back = front;
                    // Back Z is the front's Z negated and halved.
                    back.Position.Z = -front.Position.Z * 0.5f;
                    // In the full-body layout the front moves forward 0.7R and both end with
                    // radius 0.21R; otherwise the front moves 0.49R and both keep 0.63R. Full-body
                    // example, R = 0.1, Z = 0.04: front Z 0.11, back Z −0.02, both radius 0.021.
                    if (IsFullBody()) {
                        front.Position.Z += front.Radius;
                        back.Radius *= 0.3f;
                        front.Radius *= 0.3f;
                    } else {
                        front.Position.Z += front.Radius * 0.7f;
                        back.Radius *= 0.9f;
                        front.Radius *= 0.9f;
                    }
                    data.Add(back);
                    data[i] = front;
                }
            }
            _avatarData[bone.GetDepth()] = data.ToArray();
        }
    }

    /// <summary>
    /// Adds the offset, multiplies the radius and overwrites AddWeight, so entries without a Weight
    /// set AddWeight to 0.
    /// </summary>
    private void ApplyGaussianMatching(ref GaussianObject gaussian, ShapeDelta matchingData) {
        gaussian.Position += matchingData.Offset;
        gaussian.Radius *= matchingData.Scale;
        gaussian.AddWeight = matchingData.Weight;
    }

    // Applies the per-bone offsets, scales and weights to the gaussians
    private void ApplyGaussianMatchingSegmentation() {
        foreach (var bone in _actor.Bones) {
            if (!_avatarData.TryGetValue(bone.GetDepth(), out var data)) {
                continue;
            }
            // Empty arrays and bones without a table are skipped. For the rest, every table index
            // must exist in the array, or the indexing throws IndexOutOfRangeException.
            if (data.Length != 0 && _matching.TryGetValue(bone.Name, out var deltas)) {
                foreach (var id in deltas.Keys) {
                    var v = deltas[id];
                    // v is a copy of the table entry, so overriding the full-body shoulder index-0
                    // scale to 1.6 leaves _matching unchanged.
                    if (IsFullBody() && id == 0) {
                        if (bone.GetDepth() == _actor.LShoulder.GetDepth() || bone.GetDepth() == _actor.RShoulder.GetDepth()) {
                            v.Scale = 1.6f;
                        }
                    }
                    ApplyGaussianMatching(ref data[id], v);
                }
            }
        }
    }

    // Scales the gaussians of each bone by the bone scale
    private void ScaleAvatarData() {
        foreach (var bone in _actor.Bones) {
            if (_avatarData.TryGetValue(bone.GetDepth(), out var ft)) {
                if (ft.Length > 0) {
                    for (var i = 0; i < ft.Length; i++) {
                        var gaussian = ft[i];
                        // Position is scaled per axis by LocalScale times Scale. The radius uses
                        // the mean of the LocalScale components; for example, (1, 1.2, 0.9) with
                        // Scale 1 gives 1.0333.
                        gaussian.Position *= bone.LocalScale * bone.Scale;
                        var avgScale = Vector3.Dot(bone.LocalScale, Vector3.One) / 3f;
                        gaussian.Radius *= avgScale * bone.Scale;
                        // Writing back through the dictionary stores the scaled values in the
                        // array itself.
                        _avatarData[bone.GetDepth()][i].Position = gaussian.Position;
                        _avatarData[bone.GetDepth()][i].Radius = gaussian.Radius;
                    }
                }
            }
        }
    }

    // Moves the gaussians of each bone by the bone's T-pose translation
    private void TransformAvatarData() {
        foreach (var bone in _actor.Bones) {
            if (_avatarData.TryGetValue(bone.GetDepth(), out var ft)) {
                // Only the matrix translation is added here; its rotation and scale are used only
                // when GetBoundingBox measures leaves.
                var offset = _tpose[bone.GetDepth()].TranslationVector;
                for (var i = 0; i < ft.Length; i++) {
                    _avatarData[bone.GetDepth()][i].Position += offset;
                }
            }
        }
    }

    // Assigns the appearance colors to the gaussians of each bone
    private void RecolorActor(ActorAppearance app, ExpansionLevels levels) {
        if (app.ColorsNotSet) {
            foreach (var bone in _actor.Bones) {
                RecolorActor(bone, Color.White, levels);
            }
        } else {
            RecolorActor(_actor.Chest, app.ShirtColor, levels);
            RecolorActor(_actor.MiddleSpine, app.ShirtColor, levels);
            // The lower spine takes the pants color when ShirtLength is at most −0.9, the root
            // when it is below −0.7.
            RecolorActor(_actor.LowerSpine, app.ShirtLength <= -0.9f ? app.PantsColor : app.ShirtColor, levels);
            RecolorActor(_actor.Root, app.ShirtLength < -0.7f ? app.PantsColor : app.ShirtColor, levels);
            // Thigh weight is −0.6 + ShirtLength. ShirtLength 1 gives 0.4, so the first 40% of
            // thigh nodes take the shirt color; ShirtLength 0.6 or less leaves all of them
            // pants-colored.
            RecolorActor(_actor.RThigh, app.ShirtColor, app.PantsColor, -0.6f + app.ShirtLength, levels);
            RecolorActor(_actor.LThigh, app.ShirtColor, app.PantsColor, -0.6f + app.ShirtLength, levels);
            RecolorActor(_actor.RShin, app.PantsColor, levels);
            RecolorActor(_actor.LShin, app.PantsColor, levels);
            RecolorActor(_actor.RFoot, app.ShoesColor, levels);
            RecolorActor(_actor.LFoot, app.ShoesColor, levels);
            RecolorActor(_actor.RToe, app.ShoesColor, levels);
            RecolorActor(_actor.LToe, app.ShoesColor, levels);
            RecolorActor(_actor.RClavicle, app.ShirtColor, levels);
            RecolorActor(_actor.LClavicle, app.ShirtColor, levels);
            // Shoulder weight is 0.8 + 0.3·ShortSleeveLength, forearm 0.4 + 0.5·(1 +
            // LongSleeveLength) and hand 0.7·(LongSleeveLength − 0.25). LongSleeveLength 1 gives
            // the forearm 1.4, so all of it takes the arm color, and the hand 0.525.
            RecolorActor(_actor.RShoulder, app.ShirtColor, app.ArmsColor, 0.80f + 0.3f * app.ShortSleeveLength, levels);
            RecolorActor(_actor.LShoulder, app.ShirtColor, app.ArmsColor, 0.80f + 0.3f * app.ShortSleeveLength, levels);
            RecolorActor(_actor.RForearm, app.ArmsColor, app.HandsColor, 0.40f + 0.5f * (1f + app.LongSleeveLength), levels);
            RecolorActor(_actor.LForearm, app.ArmsColor, app.HandsColor, 0.40f + 0.5f * (1f + app.LongSleeveLength), levels);
            RecolorActor(_actor.RHand, app.ArmsColor, app.HandsColor, (0.70f * (app.LongSleeveLength - 0.25f)), levels);
            RecolorActor(_actor.LHand, app.ArmsColor, app.HandsColor, (0.70f * (app.LongSleeveLength - 0.25f)), levels);
            RecolorActor(_actor.Neck, app.HeadColor, levels);
            // The first half of the head nodes take HeadColor and the rest HairColor.
            RecolorActor(_actor.Head, app.HeadColor, app.HairColor, 0.5f, levels);
        }
    }

    private void RecolorActor(Bone3D bone, Color color, ExpansionLevels levels) {
        RecolorActor(bone, color, color, 1.0f, levels);
    }
    /// <summary>
    /// Colors the last-level nodes whose key equals the bone's key, in enumeration order: the first
    /// (int)(count·weight) take outerColor and the rest innerColor. For example, 10 nodes with
    /// weight 0.35 give 3 outer and 7 inner. The cast truncates toward zero, so a negative weight
    /// makes all of them inner and a weight of 1 or more all outer.
    /// </summary>
    private void RecolorActor(Bone3D bone, Color outerColor, Color innerColor, float weight, ExpansionLevels levels) {
        var avatars = levels.GetLastLevel().Where(a => a.GetIndex() == bone.GetDepth()).ToArray();
        for (var i = 0; i < avatars.Length; i++) {
            avatars[i].SetColor(i < (int)(avatars.Length * weight) ? outerColor : innerColor);
        }
    }

    /// <summary>
    /// Sliced layout. Fixed index ranges of the per-bone leaf lists are merged into bone-level
    /// groups, then into torso, arms and legs, and finally into three roots: upper body, left leg
    /// and right leg. The key given to each group is picked by hand, while leaves keep their own
    /// keys. Skip and Take return fewer items instead of throwing when a list is short.
    /// </summary>
    private IEnumerable<GaussianTreeNode> CreateAvatarGaussianObjects() {
        // The spine group takes both spine lists plus the first two gaussians of each thigh.
        var spine = CreateMergedGroup(_actor.LowerSpine.GetDepth(), _avatar[_actor.LowerSpine.GetDepth()].Concat(_avatar[_actor.MiddleSpine.GetDepth()]).Concat(_avatar[_actor.LThigh.GetDepth()].Take(2)).Concat(_avatar[_actor.RThigh.GetDepth()].Take(2)));
        var chest = CreateMergedGroup(_actor.Chest.GetDepth(), _avatar[_actor.Chest.GetDepth()]);
        // The head group also collects the neck and both clavicles.
        var head = CreateMergedGroup(_actor.Head.GetDepth(), _avatar[_actor.Head.GetDepth()].Concat(_avatar[_actor.Neck.GetDepth()]).Concat(_avatar[_actor.LClavicle.GetDepth()]).Concat(_avatar[_actor.RClavicle.GetDepth()]));
        var lShoulder = CreateMergedGroup(_actor.LShoulder.GetDepth(), _avatar[_actor.LShoulder.GetDepth()]);
        var lForearm = CreateMergedGroup(_actor.LForearm.GetDepth(), _avatar[_actor.LForearm.GetDepth()].Concat(_avatar[_actor.LHand.GetDepth()]));
        var rShoulder = CreateMergedGroup(_actor.RShoulder.GetDepth(), _avatar[_actor.RShoulder.GetDepth()]);
        var rForearm = CreateMergedGroup(_actor.RForearm.GetDepth(), _avatar[_actor.RForearm.GetDepth()].Concat(_avatar[_actor.RHand.GetDepth()]));
        // Thigh indices 2–3 form the upper part, and 4–5 plus the first shin gaussian the lower
        // part. Shin indices 1–2 and 3–6 follow.
        var lThighUpper = CreateMergedGroup(_actor.LThigh.GetDepth(), _avatar[_actor.LThigh.GetDepth()].Skip(2).Take(2));
        var lThighLower = CreateMergedGroup(_actor.LThigh.GetDepth(), _avatar[_actor.LThigh.GetDepth()].Skip(4).Take(2).Concat(_avatar[_actor.LShin.GetDepth()].Take(1)));
        var lShinUpper = CreateMergedGroup(_actor.LShin.GetDepth(), _avatar[_actor.LShin.GetDepth()].Skip(1).Take(2));
        var lShinLower = CreateMergedGroup(_actor.LShin.GetDepth(), _avatar[_actor.LShin.GetDepth()].Skip(3).Take(4));
        var lFoot = CreateMergedGroup(_actor.LFoot.GetDepth(), _avatar[_actor.LFoot.GetDepth()].Concat(_avatar[_actor.LToe.GetDepth()]));
        var rThighUpper = CreateMergedGroup(_actor.RThigh.GetDepth(), _avatar[_actor.RThigh.GetDepth()].Skip(2).Take(2));
        var rThighLower = CreateMergedGroup(_actor.RThigh.GetDepth(), _avatar[_actor.RThigh.GetDepth()].Skip(4).Take(2).Concat(_avatar[_actor.RShin.GetDepth()].Take(1)));
        var rShinUpper = CreateMergedGroup(_actor.RShin.GetDepth(), _avatar[_actor.RShin.GetDepth()].Skip(1).Take(2));
        var rShinLower = CreateMergedGroup(_actor.RShin.GetDepth(), _avatar[_actor.RShin.GetDepth()].Skip(3).Take(4));
        var rFoot = CreateMergedGroup(_actor.RFoot.GetDepth(), _avatar[_actor.RFoot.GetDepth()].Concat(_avatar[_actor.RToe.GetDepth()]));
        var torso = CreateMergedGroup(_actor.Chest.GetDepth(), new[] { spine, chest, head });
        var leftArm = CreateMergedGroup(_actor.LForearm.GetDepth(), new[] { lShoulder, lForearm });
        var rightArm = CreateMergedGroup(_actor.RForearm.GetDepth(), new[] { rShoulder, rForearm });
        var leftThigh = CreateMergedGroup(_actor.LThigh.GetDepth(), new[] { lThighUpper, lThighLower });
        var leftShin = CreateMergedGroup(_actor.LShin.GetDepth(), new[] { lShinUpper, lShinLower, lFoot });
        var rightThigh = CreateMergedGroup(_actor.RThigh.GetDepth(), new[] { rThighUpper, rThighLower });
        var rightShin = CreateMergedGroup(_actor.RShin.GetDepth(), new[] { rShinUpper, rShinLower, rFoot });
        var upperBody = CreateMergedGroup(_actor.Chest.GetDepth(), new[] { torso, leftArm, rightArm });
        var leftLeg = CreateMergedGroup(_actor.LShin.GetDepth(), new[] { leftThigh, leftShin });
        var rightLeg = CreateMergedGroup(_actor.RShin.GetDepth(), new[] { rightThigh, rightShin });
        return new[] { upperBody, leftLeg, rightLeg };
    }

    /// <summary>
    /// Full-body layout built from the ring arrays. nodes collects bone-level groups in order, and
    /// groups collects 13 sections: 0 root and spine, 1 chest, 2 neck and head, 3 left clavicle, 4
    /// and 5 the left arm, 6 right clavicle, 7 and 8 the right arm, 9 and 10 the left leg, 11 and
    /// 12 the right leg. The seven yielded roots pair them as trunk, head, clavicles and one root
    /// per limb.
    /// </summary>
    private IEnumerable<GaussianTreeNode> CreateAvatarGaussianObjectsIter() {
        var nodes = new List<GaussianTreeNode>();
        var groups = new List<GaussianTreeNode>();
        AddSpineRings(_actor.Root, nodes);
        AddSpineGroups(_actor.LowerSpine, _actor.MiddleSpine, nodes);
        groups.Add(CreateMergedGroup(_actor.Root.GetDepth(), nodes.Take(nodes.Count)));
        // Skip and Take arguments are evaluated at call time, so later additions to nodes do not
        // change which nodes a section covers.
        var start = nodes.Count;
        AddChestGroups(_actor.Chest, nodes);
        groups.Add(CreateMergedGroup(_actor.Chest.GetDepth(), nodes.Skip(start).Take(nodes.Count - start)));
        start = nodes.Count;
        nodes.Add(CreateMergedGroup(_actor.Neck.GetDepth(), _avatar[_actor.Neck.GetDepth()]));
        AddHeadGroups(_actor.Head, nodes);
        groups.Add(CreateMergedGroup(_actor.Head.GetDepth(), nodes.Skip(start).Take(nodes.Count - start)));
        start = nodes.Count;
        AddClavicleGroups(_actor.LClavicle, nodes);
        groups.Add(CreateMergedGroup(_actor.LClavicle.GetDepth(), nodes.Skip(start).Take(nodes.Count - start)));
        start = nodes.Count;
        AddRingGroups(_actor.LShoulder, nodes, 12);
        AddRingGroups(_actor.LForearm, nodes, 12);
        // The last four ring groups added are left out here; the next section picks them up
        // through start − 4 together with the hand.
        groups.Add(CreateMergedGroup(_actor.LShoulder.GetDepth(), nodes.Skip(start).Take(nodes.Count - start - 4)));
        start = nodes.Count;
        nodes.Add(CreateMergedGroup(_actor.LHand.GetDepth(), _avatar[_actor.LHand.GetDepth()]));
        // Covers the four groups before start plus the hand node added after it.
        groups.Add(CreateMergedGroup(_actor.LForearm.GetDepth(), nodes.Skip(start - 4).Take(nodes.Count - start + 4)));
        start = nodes.Count;
        AddClavicleGroups(_actor.RClavicle, nodes);
        groups.Add(CreateMergedGroup(_actor.RClavicle.GetDepth(), nodes.Skip(start).Take(nodes.Count - start)));
        start = nodes.Count;
        AddRingGroups(_actor.RShoulder, nodes, 12);
        AddRingGroups(_actor.RForearm, nodes, 12);
        groups.Add(CreateMergedGroup(_actor.RShoulder.GetDepth(), nodes.Skip(start).Take(nodes.Count - start - 4)));
        start = nodes.Count;
        nodes.Add(CreateMergedGroup(_actor.RHand.GetDepth(), _avatar[_actor.RHand.GetDepth()]));
        groups.Add(CreateMergedGroup(_actor.RForearm.GetDepth(), nodes.Skip(start - 4).Take(nodes.Count - start + 4)));
        start = nodes.Count;
        AddRingGroups(_actor.LThigh, nodes, 12);
        AddRingGroups(_actor.LShin, nodes, 12);
        groups.Add(CreateMergedGroup(_actor.LThigh.GetDepth(), nodes.Skip(start).Take(nodes.Count - start - 4)));
        start = nodes.Count;
        // Foot and toe gaussians form one node, with the same four-group tail handling as the
        // arms.
        nodes.Add(CreateMergedGroup(_actor.LFoot.GetDepth(), _avatar[_actor.LFoot.GetDepth()].Concat(_avatar[_actor.LToe.GetDepth()])));
        groups.Add(CreateMergedGroup(_actor.LShin.GetDepth(), nodes.Skip(start - 4).Take(nodes.Count - start + 4)));
        start = nodes.Count;
        AddRingGroups(_actor.RThigh, nodes, 12);
        AddRingGroups(_actor.RShin, nodes, 12);
        groups.Add(CreateMergedGroup(_actor.RThigh.GetDepth(), nodes.Skip(start).Take(nodes.Count - start - 4)));
        start = nodes.Count;
        nodes.Add(CreateMergedGroup(_actor.RFoot.GetDepth(), _avatar[_actor.RFoot.GetDepth()].Concat(_avatar[_actor.RToe.GetDepth()])));
        groups.Add(CreateMergedGroup(_actor.RShin.GetDepth(), nodes.Skip(start - 4).Take(nodes.Count - start + 4)));
        // Roots are built only as the caller enumerates.
        yield return CreateMergedGroup(_actor.MiddleSpine.GetDepth(), groups.Take(2));
        yield return CreateMergedGroup(_actor.Head.GetDepth(), new[] { groups[2] });
        yield return CreateMergedGroup(_actor.Neck.GetDepth(), new[] { groups[3], groups[6] });
        yield return CreateMergedGroup(_actor.LForearm.GetDepth(), groups.Skip(4).Take(2));
        yield return CreateMergedGroup(_actor.RForearm.GetDepth(), groups.Skip(7).Take(2));
        yield return CreateMergedGroup(_actor.LShin.GetDepth(), groups.Skip(9).Take(2));
        yield return CreateMergedGroup(_actor.RShin.GetDepth(), groups.Skip(11).Take(2));
    }

    /// <summary>
    /// Groups the 36 root gaussians from ReduceBody. The left arcs are indices 0–8 and 9–17, the
    /// right arcs 18–26 and 27–35. Each nine-gaussian arc splits into its first five and last four,
    /// and the matching parts of a side's two arcs go together. The four groups come in the order:
    /// left first five, left last four, right first five, right last four.
    /// </summary>
    private void AddSpineRings(Bone3D bone, List<GaussianTreeNode> nodes) {
        var data = _avatar[bone.GetDepth()];
        var group = CreateMergedGroup(bone.GetDepth(), data.Take(5).Concat(data.Skip(9).Take(5)));
        nodes.Add(group);
        group = CreateMergedGroup(bone.GetDepth(), data.Skip(5).Take(4).Concat(data.Skip(14).Take(4)));
        nodes.Add(group);
        group = CreateMergedGroup(bone.GetDepth(), data.Skip(18).Take(5).Concat(data.Skip(27).Take(5)));
        nodes.Add(group);
        group = CreateMergedGroup(bone.GetDepth(), data.Skip(23).Take(4).Concat(data.Skip(32).Take(4)));
        nodes.Add(group);
    }

    private void AddIndexedGroup(Bone3D bone, List<GaussianTreeNode> nodes, int[] indices, int offset) {
        // Each index is shifted by offset; an index outside the bone's list throws when the group
        // is measured.
        var group = CreateMergedGroup(bone.GetDepth(), SelectGaussians(bone.GetDepth(), indices.Select(i => i + offset).ToArray()));
        nodes.Add(group);
    }

    private void AddRingGroups(Bone3D bone, List<GaussianTreeNode> nodes, int step) {
        // One group per block of step consecutive leaves; a shorter last block is kept as it is.
        // In the full-body layout a block of 12 is the two rings made from one source gaussian.
        for (var i = 0; i < _avatar[bone.GetDepth()].Count; i += step) {
            var group = CreateMergedGroup(bone.GetDepth(), _avatar[bone.GetDepth()].Skip(i).Take(step));
            nodes.Add(group);
        }
    }

    /// <summary>
    /// Lazy: the indices are read only when the result is enumerated.
    /// </summary>
    private IEnumerable<GaussianTreeNode> SelectGaussians(int boneId, int[] indices) {
        foreach (var index in indices) {
            yield return _avatar[boneId][index];
        }
    }

    /// <summary>
    /// The node's sphere is centered on its members' bounding box, with a radius of half the box
    /// diagonal. A box from (0, 0, 0) to (0.2, 0.2, 0.1) gives center (0.1, 0.1, 0.05) and radius
    /// 0.15. With no members the center is the origin and the radius is infinite.
    /// </summary>
    private GaussianTreeNode CreateMergedGroup(int boneId, IEnumerable<GaussianTreeNode> gaussians) {
        var boundingBox = GetBoundingBox(gaussians);
        var center = (boundingBox.Minimum + boundingBox.Maximum) / 2f;
        return new GaussianTreeNode(new GaussianObject {
            Position = center,
            Radius = (boundingBox.Maximum - boundingBox.Minimum).Length() / 2f
        }, boneId, gaussians);
    }

    /// <summary>
    /// A leaf's position is transformed by its bone's T-pose matrix and the matrix translation is
    /// subtracted, which leaves only the rotation and scale applied. The radius is multiplied by
    /// the largest ScaleVector component times the actor scale, and the box is a cube of that
    /// half-size. Nodes with children are measured through their children instead.
    /// </summary>
    private BoundingBox GetBoundingBox(GaussianTreeNode g) {
        if (g.HasChildren()) {
            return GetBoundingBox(g.GetChildren());
        }
        var matrix = _tpose[g.GetIndex()];
        var transformed = Vector3.Transform(g.GetGaussian().Position, matrix);
        var pos = new Vector3(transformed.X, transformed.Y, transformed.Z) - matrix.TranslationVector;
        var scale = matrix.ScaleVector;
        var maxScale = Math.Max(scale.X, Math.Max(scale.Y, scale.Z)) * _actor.Scale;
        var scaledRad = g.GetGaussian().Radius * maxScale;
        return new BoundingBox(pos - scaledRad * Vector3.One, pos + scaledRad * Vector3.One);
    }

    private BoundingBox GetBoundingBox(IEnumerable<GaussianTreeNode> g) {
        // The box starts inverted so the first member sets both corners.
        var boundingBox = new BoundingBox(float.MaxValue * Vector3.One, float.MinValue * Vector3.One);
        foreach (var a in g) {
            var boundingBox2 = GetBoundingBox(a);
            Vector3.Min(ref boundingBox.Minimum, ref boundingBox2.Minimum, out boundingBox.Minimum);
            Vector3.Max(ref boundingBox.Maximum, ref boundingBox2.Maximum, out boundingBox.Maximum);
        }
        return boundingBox;
    }

    /// <summary>
    /// Colors the given levels using the bones of the actor from the latest build.
    /// </summary>
    private void Recolor(ActorAppearance app, ExpansionLevels levels) {
        RecolorActor(app, levels);
    }

    /// <summary>
    /// One correction from _matching: Offset is added to the position, Scale multiplies the radius,
    /// and Weight is copied to AddWeight.
    /// </summary>
    private struct ShapeDelta {
        public Vector3 Offset;
        public float Scale;
        public float Weight;
    }
}
