/*
 * Estimates the floor plane from a depth map. Valid depths from the lower third of the image are
 * converted into camera-space points. A coarse Hough vote over wide angle and distance ranges then
 * produces a rough plane. Points within 0.1 m of that plane are kept, and a finer vote runs in a
 * narrow window around it. The fine plane is returned with the count of points within 0.07 m of
 * it; if either stage has too few points, a default Plane and a count of zero are returned.
 */
using System;
using zalleLixMath;

namespace velveMex
{
    public static class FloorDetector
    {
        public static Plane DetectFloor(ushort[] depthMap, IDepthToCameraSpaceTable depthToCameraSpaceTable, out int floorPointsCount)
        {
            // The buffer holds (H + 2) · W / 3 points, which is about the pixel count of the lower
            // third. For H = 424 and W = 512 it holds 72,704 points, exactly the 142 rows from 282
            // to 423.
            var pointsCloud = new Vector3d[(depthToCameraSpaceTable.Height + 2) * depthToCameraSpaceTable.Width / 3];

            // The return value is the number of filled entries; entries past it are unused.
            var pointsCloudCount = pointsCloud.FillFrom(depthMap, depthToCameraSpaceTable);

            const double precision = 0.1; // meter
            const double fineness = 0.07; // meter

            // More than a tenth of the buffer must hold valid points, for example more than 7,270
            // in the case above.
            if (pointsCloudCount > pointsCloud.Length/10)
            {
                var houghTransform = CreateRoughHoughTransform();
                houghTransform.Vote(pointsCloud, pointsCloudCount, voteWeight: 2);
                var roughPlane = houghTransform.BestPlane;

                // The fine transform searches a window centered on the rough plane's angles and
                // distance.
                houghTransform = CreateFineHoughTransform(roughPlane);
                // Compacts the points within 0.1 m of the rough plane to the front of the buffer,
                // in place, so only the first pointsCloudCount entries remain valid.
                pointsCloudCount = pointsCloud.FilterByPlane(pointsCloudCount, roughPlane, precision);
                // The second threshold is a fortieth of the buffer, for example more than 1,817
                // points.
                if (pointsCloudCount > pointsCloud.Length/40)
                {
                    houghTransform.Vote(pointsCloud, pointsCloudCount);
                    var detectedFloor = houghTransform.BestPlane;

                    // With onlyCount set, the buffer is left unchanged and only the points within
                    // 0.07 m are counted.
                    floorPointsCount = pointsCloud.FilterByPlane(pointsCloudCount, detectedFloor, fineness, onlyCount: true);

                    return detectedFloor;
                }
            }

            // Both failure branches end here with a zero count and a default-constructed plane.
            floorPointsCount = 0;
            return new Plane();
        }

        private static int FillFrom(this Vector3d[] pointsCloud, UInt16[] depthMap, IDepthToCameraSpaceTable depthToCameraSpaceTable)
        {
            var w = depthToCameraSpaceTable.Width;
            var h = depthToCameraSpaceTable.Height;
            var count = 0;

            // Integer division starts at row h * 2 / 3, so only the lower third is scanned. The
            // depth map is indexed with the table's width and must match its dimensions.
            for (var y = h * 2 / 3; y < h; ++y)
            {
                for (var x = 0; x < w; ++x)
                {
                    var depth = depthMap[y * w + x];
                    // Zero and 65535 are treated as having no depth reading.
                    if (depth == 0 || depth == UInt16.MaxValue)
                    {
                        continue;
                    }
                    // Converts millimeters to the meters that GetSpaceCoordinates scales by.
                    var distance = depth * 0.001;
                    pointsCloud[count++] = depthToCameraSpaceTable.GetSpaceCoordinates(x, y, distance);
                    // Stops early once the buffer is full, so the remaining rows are ignored.
                    if(count == pointsCloud.Length)
                    {
                        return count;
                    }
                }
            }

            return count;
        }

        private static int FilterByPlane(this Vector3d[] pointsCloud, int pointsCloudCount, Plane plane, double maxDistanceMeters, bool onlyCount = false)
        {
            var j = 0;
            for (var i = 0; i < pointsCloudCount; ++i)
            {
                var p = pointsCloud[i];
                // Keeps a point when the absolute value of plane.Evaluate does not exceed the
                // limit. Because the write index j never passes i, no unread point is overwritten.
                if (Math.Abs(plane.Evaluate(p)) > maxDistanceMeters)
                {
                    continue;
                }
                else if (onlyCount)
                {
                    ++j;
                }
                else
                {
                    pointsCloud[j++] = p;
                }
            }
            return j;
        }

        private static HoughTransformForPlaneDetection CreateRoughHoughTransform()
        {
            const double angleShift = 15.0; // degrees

            // Elevation runs from -15° to 45° and bank from -15° to 15°, both in steps of 1.5°.
            var elevationRange = new DiscreteRange(
                start: -ToRadians(angleShift),
                end: ToRadians(45.0),
                step: ToRadians(1.5)
            );

            var bankRange = new DiscreteRange(
                start: -ToRadians(angleShift),
                end: ToRadians(angleShift),
                step: ToRadians(1.5)
            );

            // Distance runs from 0.1 m to 3.5 m in steps of 4 cm, which is 86 values before
            // floating-point rounding.
            var distanceRange = new DiscreteRange(
                start: 0.1,
                end: 3.5,
                step: 0.04
            );
            return new HoughTransformForPlaneDetection(bankRange, elevationRange, distanceRange);
        }

        private static HoughTransformForPlaneDetection CreateFineHoughTransform(Plane roughPlane)
        {
            const double angleShift = 3.0; // degrees
            const double distanceShift = 0.08; // meter

            var roughElevation = GetElevationAngle(roughPlane);
            // Each fine angle axis covers ±3° around the rough value in steps of 0.75°, and the
            // distance axis covers ±8 cm in steps of 2 cm.
            var elevationRange = new DiscreteRange(
                start: roughElevation - ToRadians(angleShift),
                end: roughElevation + ToRadians(angleShift),
                step: ToRadians(0.75)
            );
            var roughBank = GetBankAngle(roughPlane);
            var bankRange = new DiscreteRange(
                start: roughBank - ToRadians(angleShift),
                end: roughBank + ToRadians(angleShift),
                step: ToRadians(0.75)
            );

            // The distance from the origin of camera space to the rough plane centers the fine
            // distance window.
            var roughDistance = roughPlane.Distance(Vector3d.Zero);
            var distanceRange = new DiscreteRange(
                start: roughDistance - distanceShift,
                end: roughDistance + distanceShift,
                step: 0.02
            );

            return new HoughTransformForPlaneDetection(bankRange, elevationRange, distanceRange);
        }

        private static double GetElevationAngle(this Plane plane)
        {
            var z = plane.Normal.Z;
            // Clamping handles normal Z components that drift past ±1, where Math.Asin would
            // return NaN.
            if (z >=  1.0) return  Math.PI/2;
            if (z <= -1.0) return -Math.PI/2;
            return Math.Asin(z);
        }

        private static double GetBankAngle(this Plane plane)
        {
            var n = plane.Normal;
            // Measured from the Y axis toward X, so a normal along +Y gives 0.
            return Math.Atan2(n.X, n.Y);
        }

        private static double ToRadians(this double angleDegrees)
        {
            return angleDegrees * Math.PI / 180;
        }
    }
}
