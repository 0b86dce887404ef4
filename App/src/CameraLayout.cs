/*
 * Orders cameras by angle around the plane that best fits their positions, picks evenly spread
 * subsets of that order, and moves cameras by one rotation, translation and uniform scale.
 * GetAngularOrder yields a permutation of camera indices, which SelectSubset and TransformCameras
 * take as input. SelectSubset splits the order into equal runs, and when some runs yield nothing
 * it fills the gap by calling itself on the entries not yet picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using evveTix.Optics;

public static class CameraLayout
{
    /// <summary>
    /// Returns the indices 0..Count-1 sorted by angle in [0, 2π). Each angle is taken around the
    /// plane normal, between a camera's projected position and camera 0's, both measured from the
    /// projected centroid.
    /// </summary>
    public static int[] GetAngularOrder( IReadOnlyList<Camera> cams )
    {
        Plane plane = MatrixConverter2.FitPlane(cams.Select(c => c.Position).ToList());

        // Turns the fitted plane so its normal points toward +Y. The normal is the axis of the
        // signed angles, so this fixes the direction of travel around the ring. Negating D with it
        // keeps the same plane.
        if (Vector3.Dot(plane.Normal, Vector3.UnitY) < 0)
        {
            plane.Normal = -plane.Normal;
            plane.D = -plane.D;
        }

        List<Vector3> proj = cams.Select(c => MatrixConverter2.ProjectOntoPlane(c.Position, plane)).ToList();
        Vector3 pc = MatrixConverter2.Centroid(proj);
        Vector3 mainDir = MatrixConverter2.ProjectOntoPlane(pc, plane);
        return Enumerable.Range(0, cams.Count).OrderBy(c => OrderByAngle(c)).ToArray();

        float OrderByAngle(int i)
        {
            float angle = VectorAngles.SignedAngleAroundAxis(proj[i] - mainDir, proj[0] - mainDir, plane.Normal);
            // Wraps negative angles, e.g. -π/2 becomes 3π/2, so the sort goes once around starting
            // from camera 0.
            if (angle < 0) angle = MathUtil.TwoPi + angle;
            return angle;
        }

    }

    /// <summary>
    /// Keeps `left` entries of order. The order is split into `left` runs of near-equal length, and
    /// the entry at position `right` in each run is kept. If the result falls short, entries are
    /// added from the rest.
    /// </summary>
    public static int[] SelectSubset( int[] order, int left, int right )
    {
        return InternalCalc( order, left, right, true );
    }

    static int[] InternalCalc( int[] all, int left, int right, bool insertMissing )
    {
        List<int> result = new List<int>();
        int j = 0, c = -1;

        for (int i = 0; i < all.Length; i++)
        {
            // k is the run that index i falls in. With 10 entries and left = 4, k runs
            // 0,0,0,1,1,2,2,2,3,3; with right = 2 only i = 2 and i = 7 are kept, so 2 picks are
            // missing.
            int k = (i * left / all.Length);
            if (k != c)
            {
                j = 0;
                c = k;
            }
            else
                j++;

            if (j == right)
                result.Add( all[i] );
        }

        var missing = left - result.Count;

        if (insertMissing)
        {
            if (missing > 0)
            {
                // Retries the split on the unpicked entries with `missing` runs, once for each
                // in-run position. It keeps the candidate whose summed distance to the picks so
                // far is largest.
                List<int> others = all.Where( i => !result.Contains( i ) ).ToList();
                int[] best = null;
                int bst = 0;
                for (int miss = 0; miss < missing; miss++)
                {
                    var i = InternalCalc( others.ToArray(), missing, miss, false);
                    // A later in-run position can only yield fewer picks, so the search stops at
                    // the first short candidate.
                    if (i.Length < missing) break;

                    int length = 0;
                    foreach (var j1 in result)
                        foreach (var j2 in i)
                            length += distance( others, j1, j2 );

                    if (best == null || length > bst)
                    {
                        best = i;
                        bst = length;
                    }
                }

                if (best != null)
                    result.AddRange( best );

            }

            // Only the top-level call checks the count; the recursive calls pass false and may
            // return fewer entries.
            if (result.Count != left)
                throw new ApplicationException( "We have big bag or misunderstanding" );
        }

        return result.ToArray();

        int distance(List<int> list, int vv, int wv)
        {
            var v = list.IndexOf( vv );
            var w = list.IndexOf( wv );
            return Math.Abs( Math.Min( v - w, v - (list.Count - w) ) );

        }
    }

    public static void TransformCameras(MotionProject project, int[] order, Quaternion quat, Vector3 translation, float scale)
    {
        Matrix rot = Matrix.RotationQuaternion(quat);
        Matrix trn = Matrix.Translation(translation);
        // The scaling comes first in the product and the translation is not scaled, so positions
        // become rot(scale·p + translation).
        Matrix xf = Matrix.Scaling(scale) * trn * rot;

        for (int i = 0; i < order.Length; i++)
        {
            var cam = project.GetCameras()[order[i]];

            // Pre-multiplying applies quat after the camera's existing rotation, the same rotation
            // that xf applies to its position.
            cam.Rotation = quat * cam.Rotation;
            cam.Position = Vector3.TransformCoordinate(cam.Position, xf);
        }
    }
}
