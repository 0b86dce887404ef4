using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.CharacterAnimation;
using SharpDX;

/// <summary>
/// The splitting part of <see cref="ClusterBuilder"/>: a bone's nodes are put in cylindrical
/// coordinates around the bone's axis and cut into runs of chunkSize nodes.
/// </summary>
internal sealed partial class ClusterBuilder
{
    /// <summary>
    /// Chunks along the bone: nodes ordered by their height on the bone's axis.
    /// </summary>
    private IEnumerable<IEnumerable<GaussianTreeNode>> SplitIntoChunks(List<GaussianTreeNode> nodes, Bone3D bone, int chunkSize)
    {
        return Split(nodes.OrderBy(node => ToBoneCylinder(node, bone).Z), chunkSize);
    }

    /// <summary>
    /// Chunks around the bone: nodes ordered by their angle about the bone's axis.
    /// </summary>
    private IEnumerable<IEnumerable<GaussianTreeNode>> SplitClusters(List<GaussianTreeNode> nodes, Bone3D bone, int chunkSize)
    {
        return Split(nodes.OrderBy(node => ToBoneCylinder(node, bone).Y), chunkSize);
    }

    private static IEnumerable<IEnumerable<GaussianTreeNode>> Split(IEnumerable<GaussianTreeNode> ordered, int chunkSize)
    {
        return ordered.Select((node, index) => new { node, index }).GroupBy(item => item.index / chunkSize, item => item.node).Select(group => group.ToList());
    }

    /// <summary>
    /// The node's position from the bone's world position, turned so the bone's axis is Y, as
    /// (radius, angle, height).
    /// </summary>
    private static Vector3 ToBoneCylinder(GaussianTreeNode node, Bone3D bone)
    {
        Vector3 axis = Vector3.Normalize(GetBoneAxis(bone));
        Vector3 turnAxis = Vector3.Cross(axis, Vector3.UnitY);
        Quaternion turn = turnAxis.LengthSquared() < 1e-12f
            ? (Vector3.Dot(axis, Vector3.UnitY) < 0f ? Quaternion.RotationAxis(Vector3.UnitX, MathUtil.Pi) : Quaternion.Identity)
            : Quaternion.RotationAxis(Vector3.Normalize(turnAxis), (float)Math.Acos(MathUtil.Clamp(Vector3.Dot(axis, Vector3.UnitY), -1f, 1f)));
        return ToCylindrical(Vector3.Transform(node.GetGaussian().Position - BoneHierarchyExtensions.WorldPosition(bone), turn));
    }
}
