/*
 * Builds parent nodes for a tree of Gaussian spheres. Input nodes are grouped by their index, and
 * small groups are optionally folded into an ancestor bone's group. Any group larger than the
 * chunk size is cut into chunks, and each chunk is wrapped in a new node whose sphere bounds its
 * children. ClusterByBone also emits, for each chunk whose bone has a mirror bone with nodes, a
 * matching cluster built from the nearest input nodes. The settings are read only when the
 * returned sequences are enumerated, so set them before that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.Tracking;
using SharpDX;

internal sealed partial class ClusterBuilder
{
    /// <summary>
    /// Largest group kept as one chunk; a group with more nodes than this is passed to a splitter.
    /// </summary>
    private int chunkSize;

    private bool hierarchical;

    private float padding;

    /// <summary>
    /// Applied only to leaf nodes, and only while they are being bounded inside a new cluster.
    /// </summary>
    private float radiusScale;

    public int GetChunkSize()
    {
        return chunkSize;
    }

    public void SetChunkSize(int value)
    {
        chunkSize = value;
    }

    public bool GetHierarchical()
    {
        return hierarchical;
    }

    public void SetHierarchical(bool value)
    {
        hierarchical = value;
    }

    public float GetPadding()
    {
        return padding;
    }

    public void SetPadding(float value)
    {
        padding = value;
    }

    public float GetRadiusScale()
    {
        return radiusScale;
    }

    public void SetRadiusScale(float value)
    {
        radiusScale = value;
    }

    public IEnumerable<GaussianTreeNode> YieldRootCluster(IEnumerable<GaussianTreeNode> clusters, Character3D character)
    {
        // Yields one node over all inputs, keyed by the root bone's GetDepth value.
        yield return BuildCluster(clusters, character, character.Root.GetDepth());
    }

    public IEnumerable<GaussianTreeNode> ScaleClusters(IEnumerable<GaussianTreeNode> clusters, float scale)
    {
        foreach (GaussianTreeNode node in clusters)
        {
            GaussianObject gaussian = node.GetGaussian();
            // Example: radius 2 with scale 1.5 gives 3; the new node keeps the index and has the
            // original node as its only child.
            gaussian.Radius *= scale;
            yield return new GaussianTreeNode(gaussian, node.GetIndex(), new GaussianTreeNode[] { node });
        }
    }

    public IEnumerable<GaussianTreeNode> ClusterByBone(IEnumerable<GaussianTreeNode> clusters, Character3D character)
    {
        Dictionary<int, List<GaussianTreeNode>> groups = clusters
            .GroupBy(node => node.GetIndex())
            .ToDictionary(group => group.Key, group => group.ToList());
        if (GetHierarchical())
        {
            MergeSmallGroups(groups, character);
        }
        while (groups.Count > 0)
        {
            // Groups are taken and removed one at a time, so a mirror group removed below is never
            // also emitted as a group of its own.
            KeyValuePair<int, List<GaussianTreeNode>> group = groups.First();
            groups.Remove(group.Key);
            KeyValuePair<int, List<GaussianTreeNode>> parentGroup = default(KeyValuePair<int, List<GaussianTreeNode>>);
            // The bone named parent here is the mirror bone of the group's bone; its GetDepth
            // value selects the paired group.
            Bone3D parent = BoneHierarchyExtensions.GetMirrorBone(character.Bones[group.Key]);
            if (parent != null)
            {
                // The logical parent's depth has no group when the parent had no nodes; then no
                // parent cluster is built.
                parentGroup = new KeyValuePair<int, List<GaussianTreeNode>>(parent.GetDepth(), groups.TryGetValue(parent.GetDepth(), out var parentNodes) ? parentNodes : null);
                groups.Remove(parentGroup.Key);
            }
            IEnumerable<IEnumerable<GaussianTreeNode>> chunks;
            // With chunk size 8, a group of 8 stays whole while 9 is split.
            if (group.Value.Count <= GetChunkSize())
            {
                chunks = new List<GaussianTreeNode>[] { group.Value };
            }
            else
            {
                chunks = SplitIntoChunks(group.Value, character.Bones[group.Key], GetChunkSize());
            }
            foreach (IEnumerable<GaussianTreeNode> chunk in chunks)
            {
                yield return BuildCluster(chunk, character, group.Key);
                if (parentGroup.Value != null)
                {
                    // For each chunk node, the nearest node is searched among all inputs, not just
                    // the mirror group, so the pair has equal child counts; the input is
                    // enumerated again for this.
                    IEnumerable<GaussianTreeNode> nearest = chunk.Select(node => MarkerPicker.FindNearest(clusters, node, character));
                    yield return BuildCluster(nearest, character, parentGroup.Key);
                }
            }
        }
    }

    public IEnumerable<GaussianTreeNode> GroupClustersByBone(IEnumerable<GaussianTreeNode> clusters, Character3D character)
    {
        Dictionary<int, List<GaussianTreeNode>> groups = clusters
            .GroupBy(node => node.GetIndex())
            .ToDictionary(group => group.Key, group => group.ToList());
        if (GetHierarchical())
        {
            MergeSmallGroups(groups, character);
        }
        // Same grouping as ClusterByBone, but without mirror pairing and using a different
        // splitter.
        foreach (KeyValuePair<int, List<GaussianTreeNode>> group in groups)
        {
            IEnumerable<IEnumerable<GaussianTreeNode>> chunks;
            if (group.Value.Count <= GetChunkSize())
            {
                chunks = new List<GaussianTreeNode>[] { group.Value };
            }
            else
            {
                chunks = SplitClusters(group.Value, character.Bones[group.Key], GetChunkSize());
            }
            foreach (IEnumerable<GaussianTreeNode> chunk in chunks)
            {
                yield return BuildCluster(chunk, character, group.Key);
            }
        }
    }

    private void MergeSmallGroups(IDictionary<int, List<GaussianTreeNode>> groups, Character3D character)
    {
        // Walks the bone list backward. Any group with fewer than 3 nodes is appended to the first
        // ancestor that has a group and is then dropped. If no ancestor has a group, it stays as
        // it is. Example: 2 nodes, with no group on the parent and 5 on the grandparent, give the
        // grandparent 7. The moved nodes keep their own index, which ComputeBoundingSphere
        // accounts for.
        foreach (Bone3D item in Enumerable.Reverse(character.BonesHierarchy))
        {
            if (groups.TryGetValue(item.GetDepth(), out var value) && value.Count < 3)
            {
                for (Bone3D parent = item.Parent; parent != null; parent = parent.Parent)
                {
                    if (groups.TryGetValue(parent.GetDepth(), out var value2))
                    {
                        value2.AddRange(value);
                        groups.Remove(item.GetDepth());
                        break;
                    }
                }
            }
        }
    }

    private GaussianTreeNode BuildCluster(IEnumerable<GaussianTreeNode> clusters, Character3D character, int boneIndex)
    {
        // The input nodes become the children of the new node.
        BoundingSphere sphere = ComputeBoundingSphere(clusters, character, boneIndex);
        GaussianTreeNode result = new GaussianTreeNode(new GaussianObject
        {
            Position = sphere.Center,
            Radius = sphere.Radius
        }, boneIndex, clusters);
        return result;
    }

    private BoundingSphere ComputeBoundingSphere(IEnumerable<GaussianTreeNode> clusters, Character3D character, int boneIndex)
    {
        Vector3[] points = clusters.Select(node => node.GetGaussian().Position).ToArray();
        // Starts from a sphere over the child centres only; each child's own extent is merged in
        // below.
        BoundingSphere sphere = BoundingSphere.FromPoints(points);
        foreach (GaussianTreeNode item in clusters)
        {
            BoundingSphere itemSphere = new BoundingSphere(item.GetGaussian().Position, item.GetGaussian().Radius);
            if (item.IsLeaf())
            {
                itemSphere.Radius *= GetRadiusScale();
            }
            if (item.GetIndex() != boneIndex)
            {
                // A child from another bone is re-centred on each joint from its own bone up to
                // the cluster's bone. At each step the distance moved is added to the radius, so
                // the grown sphere still holds the old one. Example: radius 1 at the origin moved
                // to a joint at (3,4,0) gives radius 6.
                for (Bone3D bone = character.Bones[item.GetIndex()]; bone != null && bone.GetDepth() != boneIndex; bone = bone.Parent)
                {
                    Vector3 position = BoneHierarchyExtensions.WorldPosition(bone);
                    itemSphere.Radius += (itemSphere.Center - position).Length();
                    itemSphere.Center = position;
                }
            }
            // The merge only grows the sphere, so the result covers every child sphere.
            sphere = BoundingSphere.Merge(sphere, itemSphere);
        }
        return sphere;
    }

    private static Vector3 GetBoneAxis(Bone3D bone)
    {
        // The root and the spine and chest bones use the vertical axis; other bones use the
        // average direction to their children.
        if (bone == bone.Character.Root
            || bone == bone.Character.LowerSpine
            || bone == bone.Character.MiddleSpine
            || bone == bone.Character.Chest)
        {
            return Vector3.UnitY;
        }
        return BoneHierarchyExtensions.AverageChildDirection(bone);
    }

    private static Vector3 ToCylindrical(Vector3 point)
    {
        Vector2 planar = new Vector2(point.X, point.Z);
        float radius = planar.Length();
        // Adding π turns the Atan2 range (-π, π] into (0, 2π]. Example: (0,5,-1) gives radius 1,
        // angle π/2 and height 5.
        float angle = (float)(Math.Atan2(point.Z, point.X) + Math.PI);
        return new Vector3(radius, angle, point.Y);
    }
}
