/*
 * Walks and queries a character's bone tree: depth-first listing in a fixed child order, tests for
 * bones below the hands, pose comparisons that ignore hand bones, and left/right mirroring by
 * name. EnumerateAll and Descendants call each other to yield a bone before its subtree, and
 * SkeletonChildren picks the order at each level. The mirror and side helpers all rest on
 * MirrorName, which finds one side marker in a name and swaps it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using evveTix.CharacterAnimation;

public static class BoneHierarchyExtensions
{
    public static IEnumerable<Bone3D> AllBones(this Character3D @this)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }

        // A root that is not a Bone3D yields an empty sequence rather than throwing.
        return @this.Root is Bone3D root ? EnumerateAll(root) : Array.Empty<Bone3D>();
    }

    public static IEnumerable<Bone3D> Descendants(this Bone3D @this)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }

        // The bone itself is excluded, and each child starts its own pre-order walk.
        return SkeletonChildren(@this).SelectMany(_ => EnumerateAll(_));
    }

    public static IEnumerable<Bone3D> DirectChildren(this Bone3D @this)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }

        // Yields the bone itself followed by its whole subtree, not just one level.
        return EnumerateAll(@this);
    }

    private static IEnumerable<Bone3D> EnumerateAll(Bone3D @this)
    {
        yield return @this;
        // Recursing through Descendants keeps the SkeletonChildren order at every depth: chest,
        // then right clavicle with its subtree, then left clavicle with its subtree.
        foreach (Bone3D bone in Descendants(@this))
        {
            yield return bone;
        }
    }

    public static IEnumerable<Bone3D> SkeletonChildren(this Bone3D @this)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }
        if (@this.Character is Character3D character)
        {
            // The order changes only when both clavicles (or both thighs) hang directly from this
            // bone, putting the right side first and the left second. Otherwise the stored child
            // order is returned unchanged.
            if (@this == character.Chest && (character.RClavicle?.Parent == @this) && (character.LClavicle?.Parent == @this))
            {
                return EnumerateChildren(@this, character.RClavicle, character.LClavicle);
            }
            if (@this == character.Root && (character.RThigh?.Parent == @this) && (character.LThigh?.Parent == @this))
            {
                return EnumerateChildren(@this, character.RThigh, character.LThigh);
            }
        }
        return @this.Children;
    }

    private static IEnumerable<Bone3D> EnumerateChildren(Bone3D root, Bone3D first, Bone3D second)
    {
        yield return first;
        yield return second;
        // Except also drops repeated entries among the remaining children.
        foreach (Bone3D child in root.Children.Except(new[] { first, second }))
        {
            yield return child;
        }
    }

    public static bool IsHandDescendant(this Bone3D @this)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }
        return IsHandDescendant(@this, true, true);
    }

    /// <summary>
    /// The walk starts at the parent, so a hand is not its own descendant. A side switched off
    /// becomes null, which never matches because the loop stops before reaching a null parent.
    /// </summary>
    private static bool IsHandDescendant(Bone3D @this, bool rHand, bool lHand)
    {
        if (@this.Character is null)
        {
            return false;
        }

        Bone3D r = rHand ? @this.Character.RHand : null;
        Bone3D l = lHand ? @this.Character.LHand : null;
        for (Bone3D parent = @this.Parent; parent != null; parent = parent.Parent)
        {
            if (parent == r || parent == l)
            {
                return true;
            }
        }
        return false;
    }

    public static bool PosesDifferOutsideHands(Pose3D @this, Pose3D that, Character3D character)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }
        if (that == null)
        {
            throw new ArgumentNullException(nameof(that));
        }
        if (character == null)
        {
            throw new ArgumentNullException(nameof(character));
        }
        // Rotations are matched to bones by index, so both arrays need one entry per bone.
        if (@this.Rotations.Length != character.Bones.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(@this.Rotations));
        }
        if (that.Rotations.Length != character.Bones.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(that.Rotations));
        }
        for (int i = 0; i < character.Bones.Count; i++)
        {
            // Returns at the first differing bone that is not below either hand. Differences under
            // the hands alone give false.
            if (@this.Rotations[i] != that.Rotations[i] && !IsHandDescendant(character.Bones[i]))
            {
                return true;
            }
        }
        return false;
    }

    public static bool AllBonesOutsideHands(this PoseData @this, Character3D character)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }

        if (character == null)
        {
            throw new ArgumentNullException(nameof(character));
        }

        // True only when every key names a bone of the character that lies below a hand. An empty
        // key set gives true, and an unknown name gives false.
        return @this.BoneRotations.Keys.All(_ =>
        {
            Bone3D node = character[_];
            return node is not null && IsHandDescendant(node);
        });
    }

    public static bool AllBonesExceptLeftHand(this PoseData @this, Character3D character)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }

        if (character == null)
        {
            throw new ArgumentNullException(nameof(character));
        }

        return @this.BoneRotations.Keys.All(_ =>
        {
            Bone3D node = character[_];
            // Checks only the right-hand chain, because the lHand flag is false here.
            return node is not null && IsHandDescendant(node, true, false);
        });
    }

    public static bool AllBonesExceptRightHand(this PoseData @this, Character3D character)
    {
        if (@this == null)
        {
            throw new ArgumentNullException(nameof(@this));
        }

        if (character == null)
        {
            throw new ArgumentNullException(nameof(character));
        }

        return @this.BoneRotations.Keys.All(_ =>
        {
            Bone3D node = character[_];
            // Checks only the left-hand chain, because the rHand flag is false here.
            return node is not null && IsHandDescendant(node, false, true);
        });
    }

    public static Vector3 WorldPosition(this Bone3D @this)
    {
        // The position comes from the absolute transform in the character's T-pose, not the
        // current pose.
        return @this.GetAbsoluteTransform(@this.Character.TPose).TranslationVector;
    }

    public static Vector3 AverageChildDirection(this Bone3D @this)
    {
        if (@this.Children.Count == 0)
        {
            return Vector3.Normalize(@this.Offset);
        }

        // Sums the child offsets before normalizing, so longer children pull harder: offsets
        // (2,0,0) and (0,1,0) give about (0.89,0.45,0).
        Vector3 endpoint = Vector3.Zero;
        foreach (Bone3D child in @this.Children)
        {
            endpoint += child.Offset;
        }
        return Vector3.Normalize(endpoint);
    }
    /// <summary>
    /// The bone of the same character on the other side (left for right and back), found by its
    /// mirrored name; null for a bone on the centre line.
    /// </summary>
    public static Bone3D GetMirrorBone(Bone3D bone)
    {
        string name = MirrorName(bone.Name);
        // The first bone with exactly the mirrored name wins, and a mirrored name absent from the
        // character also gives null.
        return name == null ? null : bone.Character.Bones.FirstOrDefault(b => b.Name == name);
    }

    /// <summary>
    /// The joint of the same skeleton on the other side, found by its mirrored name; null for a
    /// joint on the centre line or a missing joint.
    /// </summary>
    public static SkeletonJoint GetSymmetricCounterpart(this SkeletonJoint joint)
    {
        string name = joint == null ? null : MirrorName(joint.Name);
        return name == null ? null : joint.Character.Bones.FirstOrDefault(b => b.Name == name);
    }

    /// <summary>
    /// Swaps the side marker of a bone name: Left/Right, a leading L/R before a capital, space,
    /// underscore or dot, and a trailing L/R after one of those. Null when the name has none.
    /// </summary>
    public static string MirrorName(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        // Whole words are tried first, one case at a time, and the first word found replaces every
        // occurrence: 'LeftHand_Left' becomes 'RightHand_Right'. Left is checked before Right in
        // each pair.
        foreach (var pair in new[] { Tuple.Create("Left", "Right"), Tuple.Create("left", "right"), Tuple.Create("LEFT", "RIGHT") })
        {
            if (name.Contains(pair.Item1))
                return name.Replace(pair.Item1, pair.Item2);
            if (name.Contains(pair.Item2))
                return name.Replace(pair.Item2, pair.Item1);
        }
        // Otherwise the first single L or R letter of either case that stands as its own part is
        // swapped, keeping its case: 'arm_l' becomes 'arm_r' and 'L.Arm' becomes 'R.Arm'.
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            if (c != 'L' && c != 'R' && c != 'l' && c != 'r')
                continue;
            bool startsPart = i == 0 || IsSeparator(name[i - 1]);
            bool endsPart = i == name.Length - 1 || IsSeparator(name[i + 1]);
            // This applies only to an upper-case first letter followed by another capital, as in
            // 'LHand' to 'RHand'. Any other letter must be followed by a separator or end the
            // name.
            bool beforeCapital = i == 0 && name.Length > 1 && char.IsUpper(name[1]) && char.IsUpper(c);
            if (startsPart && (endsPart || beforeCapital))
            {
                char mirrored = c == 'L' ? 'R' : c == 'R' ? 'L' : c == 'l' ? 'r' : 'l';
                return name.Substring(0, i) + mirrored + name.Substring(i + 1);
            }
        }
        return null;
    }

    /// <summary>
    /// True for a joint whose name carries the left side marker that MirrorName swaps.
    /// </summary>
    public static bool IsLeftBone(SkeletonJoint joint)
    {
        return SideMarker(joint.Name) == 'l';
    }

    /// <summary>
    /// True for a joint whose name carries the right side marker that MirrorName swaps.
    /// </summary>
    public static bool IsRightBone(SkeletonJoint joint)
    {
        return SideMarker(joint.Name) == 'r';
    }

    // The first letter that MirrorName changes, in lower case; '\0' for a name without a side.
    private static char SideMarker(string name)
    {
        // Compares the name with its mirror and reports the first changed letter: 'RightArm'
        // mirrors to 'LeftArm', they differ at index 0, and the result is 'r'.
        string mirrored = MirrorName(name);
        if (mirrored == null)
            return '\0';
        for (int i = 0; i < name.Length; i++)
        {
            if (name[i] != mirrored[i])
                return char.ToLowerInvariant(name[i]);
        }
        return '\0';
    }

    private static bool IsSeparator(char c)
    {
        // Hyphen and colon also count as separators.
        return c == ' ' || c == '_' || c == '.' || c == '-' || c == ':';
    }
}
