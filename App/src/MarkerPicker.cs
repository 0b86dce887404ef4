/*
 * Picks the marker node that best mirrors the target across the X = 0 plane. The x coordinate of
 * each candidate is negated, and candidates must match on index, a similar radius and closeness.
 */
using evveTix.CharacterAnimation;
using SharpDX;
using System.Collections.Generic;
using System.Linq;

static class MarkerPicker
{
    public static GaussianTreeNode FindNearest( IEnumerable<GaussianTreeNode> nodes, GaussianTreeNode target, Character3D c )
    {
        var bone = c.Bones[target.GetIndex()];
        // Falls back to the bone itself when it has no mirror counterpart.
        var node = BoneHierarchyExtensions.GetMirrorBone( bone ) ?? bone;
        // Each candidate is paired with its distance to the target after negating the candidate's
        // x coordinate.
        return nodes.Select( a => new Pair6<GaussianTreeNode, float>( a, Vector3.Distance( target.GetGaussian().Position, new Vector3( -1, 1, 1 ) * a.GetGaussian().Position ) ) ).Where( t =>
        {
            if( t.GetFirst().GetIndex() != node.GetDepth() )
                return false;

            // Radii must agree within a fifth of the target radius. For example, a radius of 0.5
            // allows 0.4 to 0.6.
            if( !MathUtil.WithinEpsilon( t.GetFirst().GetGaussian().Radius, target.GetGaussian().Radius, target.GetGaussian().Radius / 5.0f ) )
                return false;

            // The mirrored distance must be under a third of the radius, for example below 0.1 for
            // a radius of 0.3. If no candidate passes, FirstOrDefault returns null.
            return t.GetSecond() < target.GetGaussian().Radius / 3.0f;
        } ).OrderBy( b => b.GetSecond() ).Select( a => a.GetFirst() ).FirstOrDefault();
    }

    public static void ApplyPose( IEnumerable<GaussianTreeNode> nodes, Character3D c )
    {
    }
}
