/*
 * Finds the dominant plane in a 3-D point cloud by Hough voting over discretised normal directions
 * (bank and elevation angles) and plane distances. The constructor precomputes one unit normal per
 * angle pair. Vote adds each sampled point's vote to the distance cell it falls in, for every
 * normal. Votes are never cleared, so repeated Vote calls accumulate. BestPlane takes the
 * strongest cell, refines it to fractional indices and converts it back to a plane.
 */
using System;
using System.Threading.Tasks;
using zalleLixMath;

namespace velveMex
{
    public sealed unsafe class HoughTransformForPlaneDetection
    {
        public readonly DiscreteRange BankAngleRange;
        public readonly DiscreteRange ElevationAngleRange;
        public readonly DiscreteRange DistanceRange;

        /// <summary>
        /// The accumulator is a flat [bank][elevation][distance] array, with cell index (bank·E +
        /// elevation)·D + distance, where E and D are the elevation and distance counts; e.g. 10 ×
        /// 5 × 20 gives 1000 cells.
        /// </summary>
        private readonly int[] votes;
        /// <summary>
        /// Holds one normal per (bank, elevation) pair at index bank·E + elevation, matching the
        /// accumulator's outer two levels.
        /// </summary>
        private readonly Vector3d[] normalsMap;

        public HoughTransformForPlaneDetection(DiscreteRange bankAngleRange, DiscreteRange elevationAngleRange, DiscreteRange distanceRange)
        {
            BankAngleRange = bankAngleRange;
            ElevationAngleRange = elevationAngleRange;
            DistanceRange = distanceRange;

            votes = new int[BankAngleRange.Count * ElevationAngleRange.Count * DistanceRange.Count];
            normalsMap = new Vector3d[BankAngleRange.Count * ElevationAngleRange.Count];
            FillNormalsMap();
        }

        /// <summary>
        /// Normals are filled in bank-major order so Vote can walk them with a pointer in step with
        /// the accumulator.
        /// </summary>
        private void FillNormalsMap()
        {
            int ind = 0;
            for (int bankIndex = 0; bankIndex < BankAngleRange.Count; bankIndex++)
            {
                double bankAngle = BankAngleRange.IndexToValue(bankIndex);
                for (int elevationIndex = 0; elevationIndex < ElevationAngleRange.Count; elevationIndex++)
                {
                    double elevationAngle = ElevationAngleRange.IndexToValue(elevationIndex);
                    normalsMap[ind++] = GetNormalFromAngles(bankAngle, elevationAngle);
                }
            }
        }

        /// <summary>
        /// Each parallel iteration owns one bank slice of the accumulator, so no two threads write
        /// the same cell and no locking is needed. pointsStep subsamples the cloud; with step 3 and
        /// 10 points, points 0, 3, 6 and 9 vote. Each vote adds voteWeight to its cell.
        /// </summary>
        public void Vote(Vector3d[] pointsCloud, int pointsCloudCount, int pointsStep = 1, int voteWeight = 1)
        {
            // Half the logical processors, rounded up, work on bank slices at once.
            Parallel.For(0, BankAngleRange.Count, new ParallelOptions { MaxDegreeOfParallelism = (Environment.ProcessorCount + 1) / 2 }, bankIndex =>
            {
                // The arrays are pinned inside each iteration, so its pointers are valid only for
                // that slice's work.
                fixed (int* firstVote = votes)
                {
                    fixed (Vector3d* firstNormal = normalsMap)
                    {
                        fixed (Vector3d* firstPoint = pointsCloud)
                        {
                            int* vote = firstVote + bankIndex * ElevationAngleRange.Count * DistanceRange.Count;
                            Vector3d* normal = firstNormal + bankIndex * ElevationAngleRange.Count;
                            for (Vector3d* lastNormal = normal + ElevationAngleRange.Count; normal < lastNormal; normal++)
                            {
                                Vector3d v1 = *normal;
                                Vector3d* point = firstPoint;
                                Vector3d* lastPoint = point + pointsCloudCount;
                                while (point < lastPoint)
                                {
                                    Vector3d v2 = *point;
                                    // The negated | product of this normal and the point gives the
                                    // distance this point votes for under this normal.
                                    double distance = -(v1 | v2);
                                    int distanceIndex = DistanceRange.ValueToNearestIndex(distance);
                                    // Distances that fall outside the range cast no vote.
                                    if (DistanceRange.IsIndexIn(distanceIndex))
                                    {
                                        int* voteCell = vote + distanceIndex;
                                        *voteCell = *voteCell + voteWeight;
                                    }
                                    point += pointsStep;
                                }
                                // Advances to the next normal's run of D distance cells.
                                vote += DistanceRange.Count;
                            }
                        }
                    }
                }
            });
        }

        public Plane BestPlane
        {
            get
            {
                if (votes == null)
                    return default(Plane);

                // maxVote starts at 0 and the test is strict, so ties keep the first cell in scan
                // order, and an accumulator with no positive vote yields indices (0, 0, 0).
                int maxVote = 0;
                int maxVoteBankIndex = 0;
                int maxVoteElevationIndex = 0;
                int maxVoteDistanceIndex = 0;
                int i = 0;
                for (int bankIndex = 0; bankIndex < BankAngleRange.Count; bankIndex++)
                {
                    for (int elevationIndex = 0; elevationIndex < ElevationAngleRange.Count; elevationIndex++)
                    {
                        for (int distanceIndex = 0; distanceIndex < DistanceRange.Count; distanceIndex++)
                        {
                            int vote = votes[i++];
                            if (vote > maxVote)
                            {
                                maxVote = vote;
                                maxVoteBankIndex = bankIndex;
                                maxVoteElevationIndex = elevationIndex;
                                maxVoteDistanceIndex = distanceIndex;
                            }
                        }
                    }
                }

                // The refined indices are fractional and go straight into IndexToValue.
                Vector3d tuple = SubpixelCorrection(maxVoteBankIndex, maxVoteElevationIndex, maxVoteDistanceIndex);
                double bankAngle = BankAngleRange.IndexToValue(tuple.X);
                double elevationAngle = ElevationAngleRange.IndexToValue(tuple.Y);
                double distance = DistanceRange.IndexToValue(tuple.Z);
                Vector3d normal = GetNormalFromAngles(bankAngle, elevationAngle);
                return new Plane(normal.X, normal.Y, normal.Z, distance);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static Vector3d GetNormalFromAngles(double bankAngle, double elevationAngle)
        {
            // The result is a unit vector because cos²e(sin²b + cos²b) + sin²e = 1; bank 0 with
            // elevation 0 gives (0, 1, 0), and positive elevation tilts it towards +Z.
            double cosElev = Math.Cos(elevationAngle);
            return new Vector3d(cosElev * Math.Sin(bankAngle), cosElev * Math.Cos(bankAngle), Math.Sin(elevationAngle));
        }

        private Vector3d SubpixelCorrection(int bankIndex, int elevationIndex, int distanceIndex)
        {
            // Refinement reads one cell on either side along every axis, so a peak that fails
            // IsInnerIndex on any axis is returned unrefined.
            if (!BankAngleRange.IsInnerIndex(bankIndex)
                || !ElevationAngleRange.IsInnerIndex(elevationIndex)
                || !DistanceRange.IsInnerIndex(distanceIndex)
                )
                return new Vector3d(bankIndex, elevationIndex, distanceIndex);

            int x = bankIndex, y = elevationIndex, z = distanceIndex;
            // Central differences give the gradient, second differences give the Hessian's
            // diagonal, and the four-point stencils give its off-diagonal terms, all taken on raw
            // vote counts.
            double gradX = (f(x + 1, y, z) - f(x - 1, y, z)) / 2;
            double gradY = (f(x, y + 1, z) - f(x, y - 1, z)) / 2;
            double gradZ = (f(x, y, z + 1) - f(x, y, z - 1)) / 2;
            double gradX2 = f(x + 1, y, z) + f(x - 1, y, z) - 2 * f(x, y, z);
            double gradY2 = f(x, y + 1, z) + f(x, y - 1, z) - 2 * f(x, y, z);
            double gradZ2 = f(x, y, z + 1) + f(x, y, z - 1) - 2 * f(x, y, z);
            double mixedGradX_Y = (f(x + 1, y + 1, z) - f(x + 1, y - 1, z) - f(x - 1, y + 1, z) + f(x - 1, y - 1, z)) / 4;
            double mixedGradX_Z = (f(x + 1, y, z + 1) - f(x + 1, y, z - 1) - f(x - 1, y, z + 1) + f(x - 1, y, z - 1)) / 4;
            double mixedGradY_Z = (f(x, y + 1, z + 1) - f(x, y + 1, z - 1) - f(x, y - 1, z + 1) + f(x, y - 1, z - 1)) / 4;
            // m is the determinant of the symmetric 3×3 Hessian.
            double m = gradX2 * gradY2 * gradZ2 + 2 * (mixedGradX_Y * mixedGradY_Z * mixedGradX_Z) - mixedGradX_Z * gradY2 * mixedGradX_Z
                - mixedGradY_Z * mixedGradY_Z * gradX2 - gradZ2 * mixedGradX_Y * mixedGradX_Y;
            const double eps = 1e-6;
            // A near-singular Hessian (|m| < 1e-6) zeroes the step and leaves the peak at its
            // integer cell.
            double inv_m = Math.Abs(m) < eps ? 0 : -1 / m;
            // dx, dy and dz solve Hessian·d = -gradient by Cramer's rule, which is one Newton step
            // to the extremum of the local quadratic fit.
            double dx = inv_m * (gradX * gradY2 * gradZ2 + mixedGradX_Y * mixedGradY_Z * gradZ + mixedGradX_Z * gradY * mixedGradY_Z
                - mixedGradX_Z * gradY2 * gradZ - mixedGradY_Z * mixedGradY_Z * gradX - gradZ2 * mixedGradX_Y * gradY);
            double dy = inv_m * (gradX2 * gradY * gradZ2 + gradX * mixedGradY_Z * mixedGradX_Z + mixedGradX_Z * mixedGradX_Y * gradZ
                - mixedGradX_Z * gradY * mixedGradX_Z - mixedGradY_Z * gradZ * gradX2 - gradZ2 * gradX * mixedGradX_Y);
            double dz = inv_m * (gradX2 * gradY2 * gradZ + mixedGradX_Y * gradY * mixedGradX_Z + gradX * mixedGradX_Y * mixedGradY_Z
                - gradX * gradY2 * mixedGradX_Z - gradY * mixedGradY_Z * gradX2 - gradZ * mixedGradX_Y * mixedGradX_Y);
            // A step of more than two cells is discarded, but only on the axis where it occurs.
            if (Math.Abs(dx) > 2)
                dx = 0;
            if (Math.Abs(dy) > 2)
                dy = 0;
            if (Math.Abs(dz) > 2)
                dz = 0;
            return new Vector3d(x + dx, y + dy, z + dz);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private double f(int i, int j, int k) => votes[i * ElevationAngleRange.Count * DistanceRange.Count + j * DistanceRange.Count + k];
    }
}
