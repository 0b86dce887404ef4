// Stand-in for the maker's skeleton-model library (zalleLixSkeletonModels.Kinect2): T-pose detection on a sensor body, written from its callers.
using System;
using zalleLixMath;

namespace zalleLixSkeletonModels.Kinect2
{
    public struct ActorTPoseData
    {
        /// <summary>
        /// Both arms are tracked, straight and held out sideways.
        /// </summary>
        public bool IsTPoseCandidate;
    }

    public static class K2TrackingCalc
    {
        // The sensor's joint order.
        private const int ShoulderLeft = 4, ElbowLeft = 5, WristLeft = 6;
        private const int ShoulderRight = 8, ElbowRight = 9, WristRight = 10;
        private const double MaxBendCos = 0.9;      // about 25 degrees between upper arm and forearm
        private const double MaxSlopeSin = 0.34;    // about 20 degrees from the horizontal

        public static ActorTPoseData GetActorTPoseData(K2SkeletonBody body)
        {
            bool left = IsArmOut(body, ShoulderLeft, ElbowLeft, WristLeft);
            bool right = IsArmOut(body, ShoulderRight, ElbowRight, WristRight);
            // The two arms must point to opposite sides.
            if (left && right)
            {
                double leftX = body.JointGlobalPositions[WristLeft].X - body.JointGlobalPositions[ShoulderLeft].X;
                double rightX = body.JointGlobalPositions[WristRight].X - body.JointGlobalPositions[ShoulderRight].X;
                left = right = leftX * rightX < 0;
            }
            return new ActorTPoseData { IsTPoseCandidate = left && right };
        }

        private static bool IsArmOut(K2SkeletonBody body, int shoulder, int elbow, int wrist)
        {
            if (body.JointTrackingStatuses[shoulder] != TrackingStatus.Tracked || body.JointTrackingStatuses[elbow] != TrackingStatus.Tracked || body.JointTrackingStatuses[wrist] != TrackingStatus.Tracked)
                return false;
            Vector3d upper = Direction(body.JointGlobalPositions[shoulder], body.JointGlobalPositions[elbow]);
            Vector3d lower = Direction(body.JointGlobalPositions[elbow], body.JointGlobalPositions[wrist]);
            double cos = upper.X * lower.X + upper.Y * lower.Y + upper.Z * lower.Z;
            return cos >= MaxBendCos && Math.Abs(upper.Y) <= MaxSlopeSin && Math.Abs(lower.Y) <= MaxSlopeSin;
        }

        private static Vector3d Direction(Vector3d from, Vector3d to)
        {
            var d = new Vector3d(to.X - from.X, to.Y - from.Y, to.Z - from.Z);
            double length = Math.Sqrt(d.X * d.X + d.Y * d.Y + d.Z * d.Z);
            return length > 0 ? new Vector3d(d.X / length, d.Y / length, d.Z / length) : d;
        }
    }
}
