/*
 * Estimates a character's placement on a background thread from per-camera 3D point samples.
 * Submit hands over a frame and resets a completion event. The worker loop then keeps each
 * camera's in-range points, selects points near a vertical body axis and in a ring at upper-body
 * height, and fits principal axes to both sets. If the shapes and angles pass, it moves and turns
 * a clone of the initial pose. GetLatestPose returns that pose once the event is set, and Stop
 * ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using cytaRia;
using SharpDX;
using static PrincipalAxes;

internal sealed class PoseEstimator {
    /// <summary>
    /// A set needs more than this many points to be fitted, so exactly 10 points is rejected.
    /// </summary>
    const int MinPoints = 10;

    readonly Thread workerThread;             // worker thread for pose estimation

    /// <summary>
    /// Null when the last processed frame failed FitPose; read by GetLatestPose under frameLock.
    /// </summary>
    evveTix.CharacterAnimation.Pose3D solvedPose;  // solved current pose

    /// <summary>
    /// Written by the worker thread and copied by GetLatestPose without taking a lock.
    /// </summary>
    AxisFit bodyFit, firstHalfFit, secondHalfFit;    // fitted axes of the last processed frame
    readonly evveTix.CharacterAnimation.Pose3D initialPose; // pose to be moved and turned

    // set by Stop to end the worker thread
    bool stopRequested;

    // storage for camera data transfer to the worker thread
    SampleBuffer buffer;

    // end index of each camera's points in the buffer
    readonly int[] pointRanges;

    /// <summary>
    /// Only the first bodyCount entries belong to the current frame; like the other point sets it
    /// holds half the buffer capacity.
    /// </summary>
    readonly zalleLixMath.Vector3d[] bodyPoints;
    readonly double[] bodyWeights;
    int bodyCount;

    /// <summary>
    /// After SplitByPlane, the front of these arrays holds only the first half, compacted in place.
    /// </summary>
    readonly zalleLixMath.Vector3d[] upperPoints;
    readonly double[] upperWeights;
    int upperCount;

    /// <summary>
    /// Filled by SplitByPlane with the points on the other side of the split plane.
    /// </summary>
    readonly zalleLixMath.Vector3d[] secondHalfPoints;
    readonly double[] secondHalfWeights;
    int secondHalfCount;

    readonly IReadOnlyList<evveTix.Optics.Camera> cameras;

    readonly float height; // height of character

    /// <summary>
    /// A newer Submit replaces this before the worker takes it, so only the most recent frame is
    /// processed; it is null once handled.
    /// </summary>
    SkeletonFrameBuffer pendingFrame;

    readonly TraceWriter trace = new TraceWriter(ResourceStrings4.GetString(-194612183));

    /// <summary>
    /// Guards pendingFrame, frameId and solvedPose between Submit, the worker and GetLatestPose.
    /// </summary>
    readonly object frameLock = new object();

    /// <summary>
    /// The worker holds this for each whole iteration, so Stop and GetLatestPose wait while a frame
    /// is being processed.
    /// </summary>
    readonly object stopLock = new object();

    // signals that the submitted frame has been processed
    readonly ManualResetEventSlim frameProcessed = new ManualResetEventSlim();

    /// <summary>
    /// Id from the last Submit, reported as the processed frame id; it stays -1 until the first
    /// submit.
    /// </summary>
    int frameId = -1;

    /// <summary>
    /// Both arrays sit at offset 0. ProcessFrame writes samples through candidates, and
    /// WeightedCentroid and SelectPoints read the same storage through points, using W as each
    /// point's weight.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    struct SampleBuffer {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public Vector4[] points;

        [System.Runtime.InteropServices.FieldOffset(0)]
        public FloatQuad[] candidates;
    }

    public PoseEstimator(int capacity, IReadOnlyList<evveTix.Optics.Camera> cameras, float height, evveTix.CharacterAnimation.Pose3D initialPose) {
        this.cameras = cameras;
        this.height = height;
        this.initialPose = initialPose;

        buffer.points = new Vector4[capacity];

        // Entry 0 stays 0 and entry c+1 holds the running count after camera c, so camera c owns
        // buffer indices from pointRanges[c] up to pointRanges[c+1].
        pointRanges = new int[cameras.Count + 1];

        bodyPoints = new zalleLixMath.Vector3d[capacity / 2];
        bodyWeights = new double[capacity / 2];
        upperPoints = new zalleLixMath.Vector3d[capacity / 2];
        upperWeights = new double[capacity / 2];

        secondHalfPoints = new zalleLixMath.Vector3d[capacity / 2];
        secondHalfWeights = new double[capacity / 2];

        // Loops until Stop. Each pass takes stopLock, then frameLock, handles a pending frame if
        // there is one, and publishes the result.
        workerThread = new Thread(() => {
            while (true) {
                lock (stopLock) {
                    if (stopRequested)
                        break;

                    lock (frameLock) {
                        if (pendingFrame != null) {
                            ProcessFrame(pendingFrame);

                            // The body fit supplies the position and the first-half fit the
                            // heading; the second half only takes part in acceptance.
                            if (FitPose(out bodyFit, out firstHalfFit, out secondHalfFit))
                                solvedPose = ApplyPlanePose(initialPose, bodyFit, firstHalfFit, this.cameras[0]);
                            else
                                solvedPose = null;

                            pendingFrame = null;
                            // Set only after solvedPose is stored, so a set event means solvedPose
                            // belongs to this frame.
                            frameProcessed.Set();
                        }
                    }
                }
            }
        }) {
            Name = GetType().Name,
            IsBackground = true
        };
        workerThread.Start();
    }

    /// <summary>
    /// minDistance is where the camera's vertical view spans 0.8 of the character height: with
    /// height 1.8 and a 60° field, 1.44 / (2·tan 30°) ≈ 1.25. maxDistance is fixed at 6.
    /// </summary>
    public static void ComputeSearchRange(evveTix.Optics.Camera camera, float height, out float minDistance, out float maxDistance) {
        maxDistance = 6f;
        minDistance = (float)(0.8 * height / (2d * Math.Tan(MathUtil.DegreesToRadians(camera.VerticalFieldOfViewInDegrees / 2f))));
    }

    /// <summary>
    /// Both bounds are exclusive, so a point exactly at either distance is rejected.
    /// </summary>
    public static bool IsWithinRange(ref FloatQuad point, Vector3 origin, float minDistance, float maxDistance) {
        Vector3 offset = new Vector3(origin.X - point.X, origin.Y - point.Y, origin.Z - point.Z);
        float distance = offset.Length();
        return distance > minDistance && distance < maxDistance;
    }

    /// <summary>
    /// After Stop, or while the latest submitted frame is unprocessed, returns null with
    /// processedFrameId -1. Otherwise returns the solved pose, which itself is null when the fit
    /// failed.
    /// </summary>
    public evveTix.CharacterAnimation.Pose3D GetLatestPose(out AxisFit body, out AxisFit firstHalf, out AxisFit secondHalf, out int processedFrameId) {
        body = bodyFit;
        firstHalf = firstHalfFit;
        secondHalf = secondHalfFit;
        processedFrameId = -1;

        lock (stopLock) {
            if (stopRequested)
                return null;
        }

        if (!frameProcessed.IsSet)
            return null;

        lock (frameLock) {
            processedFrameId = frameId;
            return solvedPose;
        }
    }

    public void Stop() {
        lock (stopLock)
            stopRequested = true;
    }

    public int[] GetPointRanges() {
        return pointRanges;
    }

    /// <summary>
    /// Resetting the event under frameLock makes GetLatestPose return null until the worker has
    /// handled this frame.
    /// </summary>
    public void Submit(SkeletonFrameBuffer frame, int id) {
        lock (frameLock) {
            pendingFrame = frame;
            frameId = id;

            frameProcessed.Reset();
        }
    }

    // copies the points of each camera that lie within its depth range
    void ProcessFrame(SkeletonFrameBuffer frame) {
        // count runs across all cameras, so each camera's kept points follow the previous camera's
        // points in the buffer.
        int camera, count = 0;

        for (camera = 0; camera < frame.GetCapacity(); camera++) {
            float minDistance, maxDistance;
            ComputeSearchRange(cameras[camera], height, out minDistance, out maxDistance);

            DataBlock<FloatQuad>.Bucket bucket = frame.kinectFrames[camera];
            for (int i = bucket.Start; i < bucket.End; i++) {
                // Each sample goes into the next free slot and stays only if count advances; a
                // rejected sample is overwritten by the next one.
                buffer.candidates[count] = bucket.Data[i];

                if (IsWithinRange(ref buffer.candidates[count], cameras[camera].Position, minDistance, maxDistance))
                    count++;
            }

            GetPointRanges()[camera + 1] = count;
        }

        frame = null;

        // body locating and culling
        SelectPoints();
    }

    // sorts the points into those near the vertical body axis and those in a ring at upper-body height
    void SelectPoints() {
        Vector4 point;
        Vector3 center;
        float dz, horizontalDistance;

        // weighted centroid of all points
        Vector3 centroid = WeightedCentroid(Vector3.Zero, 0f);

        // refined centroid of points within 0.6 of the height around the first one
        center = WeightedCentroid(centroid, height * height * 0.36f);

        int index = 0, bodyIndex = 0, upperIndex = 0;

        // Walks the buffer camera by camera so each point is tested against the camera that
        // produced it; index carries over between cameras.
        for (int camera = 0; camera < GetPointRanges().Length - 1; camera++) {
            for (; index < GetPointRanges()[camera + 1]; index++) {
                point = buffer.points[index];

                float dx = center.X - point.X;
                dz = center.Z - point.Z;
                horizontalDistance = (float)Math.Sqrt(dx * dx + dz * dz);

                // With height 1.8, body points lie within 0.36 horizontally of the center. Ring
                // points lie within 0.36 of Y = center.Y + 0.54 and between 0.18 and 0.9
                // horizontally. A point can fall in both sets.
                if (IsInTrackedArea(ref point, cameras[camera], height, 0.1f)) {
                    if (IsNearAxis(horizontalDistance, height)) {
                        bodyWeights[bodyIndex] = point.W;
                        bodyPoints[bodyIndex++] = new zalleLixMath.Vector3d(point.X, point.Y, point.Z);
                    }

                    if (IsInUpperRing(ref point, center, height, horizontalDistance)) {
                        upperWeights[upperIndex] = point.W;
                        upperPoints[upperIndex++] = new zalleLixMath.Vector3d(point.X, point.Y, point.Z);
                    }
                }
            }
        }

        // FitPose checks these counts against MinPoints.
        bodyCount = bodyIndex;
        upperCount = upperIndex;
    }

    // splits the upper points by the plane through the fit's centroid, normal to its main axis
    void SplitByPlane(AxisFit plane, out AxisFit firstHalf, out AxisFit secondHalf) {
        int firstCount = 0;
        secondHalfCount = 0;
        for (int i = 0; i < upperCount; i++) {
            // The sign of the | product of the point's offset with Axis1 picks the side, and zero
            // goes to the second half. Entries of upperPoints past firstCount keep their earlier
            // values.
            if ((upperPoints[i] - plane.Centroid | plane.Axis1) > 0) {
                upperPoints[firstCount] = upperPoints[i];
                upperWeights[firstCount++] = upperWeights[i];
            }
            else {
                secondHalfPoints[secondHalfCount] = upperPoints[i];
                secondHalfWeights[secondHalfCount++] = upperWeights[i];
            }
        }

        // A half with 10 or fewer points gets a default AxisFit instead of a fit.
        firstHalf = firstCount <= MinPoints
                    ? new AxisFit()
                    : PrincipalAxes.ComputePrincipalAxes(upperPoints, upperWeights, firstCount);

        secondHalf = secondHalfCount <= MinPoints
                    ? new AxisFit()
                    : PrincipalAxes.ComputePrincipalAxes(secondHalfPoints, secondHalfWeights, secondHalfCount);
    }

    /// <summary>
    /// With maxDistanceSquared 0, every point in the tracked area counts. A positive value also
    /// requires the point to lie strictly within that squared distance of center.
    /// </summary>
    Vector3 WeightedCentroid(Vector3 center, float maxDistanceSquared) {
        Vector3 sum = Vector3.Zero;
        Vector4 point;
        float weight = 0;

        // for each camera
        int index = 0;
        for (int camera = 0; camera < GetPointRanges().Length - 1; camera++) {
            while (index < GetPointRanges()[camera + 1]) {
                point = buffer.points[index++];

                if (maxDistanceSquared > 0)
                    if (!IsNearby(ref point, ref center, maxDistanceSquared))
                        continue;

                // The minimum height here is 0.15, while SelectPoints uses 0.1.
                if (IsInTrackedArea(ref point, cameras[camera], height, 0.15f)) {
                    sum.X += point.X * point.W;
                    sum.Y += point.Y * point.W;
                    sum.Z += point.Z * point.W;

                    weight += point.W;
                }
            }
        }

        sum /= weight;
        return sum;
    }

    public static bool IsNearby(ref Vector4 point, ref Vector3 center, float maxDistanceSquared) { float dx = point.X - center.X, dy = point.Y - center.Y, dz = point.Z - center.Z; return dx * dx + dy * dy + dz * dz < maxDistanceSquared; }

    // checks the point's height and that it lies in the middle of the camera image horizontally
    static bool IsInTrackedArea(ref Vector4 point, evveTix.Optics.Camera camera, float height, float minHeight) {
        Vector3 position = new Vector3(point.X, point.Y, point.Z);

        // With height 1.8, the point's Y must lie between minHeight and 2.16.
        if (position.Y < minHeight || position.Y > height * 1.2f)
            return false;

        // Keeps points whose projected x falls in the middle 80% of the image, for example pixels
        // 192 to 1728 on an image 1920 wide.
        float relativeX = camera.Project(position).X / camera.ResolutionWidth;

        return relativeX > 0.1f && relativeX < 0.9f;
    }

    static bool IsNearAxis(float horizontalDistance, float height) { return horizontalDistance < height * 0.2f; }

    static bool IsInUpperRing(ref Vector4 point, Vector3 center, float height, float horizontalDistance) {
        float ringHeight = center.Y + height * 0.3f;
        return Math.Abs(point.Y - ringHeight) < height * 0.2f && horizontalDistance < height * 0.5f && horizontalDistance > height * 0.1f;
    }

    bool FitPose(out AxisFit body, out AxisFit firstHalf, out AxisFit secondHalf) {
        firstHalf = new AxisFit();
        secondHalf = new AxisFit();

        // Both sets need at least 11 points.
        if (bodyCount <= MinPoints || upperCount <= MinPoints) {
            body = new AxisFit();
            return false;
        }

        body = PrincipalAxes.ComputePrincipalAxes(bodyPoints, bodyWeights, bodyCount);

        AxisFit upper = PrincipalAxes.ComputePrincipalAxes(upperPoints, upperWeights, upperCount);
        bool accepted;

        // horizontal distance between both centroids must not exceed the body's second extent
        {
            // Zeroing Y compares the two centroids only in the horizontal plane.
            var bodyCentroid = body.Centroid;
            bodyCentroid.Y = 0;

            var upperCentroid = upper.Centroid;
            upperCentroid.Y = 0;

            if ((bodyCentroid - upperCentroid).Length > body.Length2)
                return false;
        }

        // elongated sets, body axis vertical and upper axis across it
        accepted = body.Length1 > body.Length2 * 2 && upper.Length1 > upper.Length2 * 4
            && Math.Abs(body.Axis1 | upper.Axis1) < 0.2
            && Math.Abs(body.Axis1 | zalleLixMath.Vector3d.UnitY) > 0.9;

        // both halves of the upper set must also be elongated and across the body axis
        if (accepted) {
            // Splitting overwrites upperPoints, so it runs only after the whole upper set has been
            // fitted.
            SplitByPlane(upper, out firstHalf, out secondHalf);

            // Each half's main extent must exceed three times its second. For unit axes, a |dot|
            // below 0.2 keeps an axis within about 11.5° of perpendicular to the body axis. The
            // earlier test also required four times for the whole upper set and |dot| above 0.9
            // (within about 26° of vertical) for the body.
            accepted = firstHalf.Length1 > firstHalf.Length2 * 3 && Math.Abs(body.Axis1 | firstHalf.Axis1) < 0.2
                && secondHalf.Length1 > secondHalf.Length2 * 3 && Math.Abs(body.Axis1 | secondHalf.Axis1) < 0.2;
        }

        return accepted;
    }

    public static evveTix.CharacterAnimation.Pose3D ApplyPlanePose(evveTix.CharacterAnimation.Pose3D pose, AxisFit position, AxisFit direction, evveTix.Optics.Camera camera) {
        // Works on a clone so initialPose is unchanged across frames; the Y translation and the
        // non-root rotations keep the clone's values.
        evveTix.CharacterAnimation.Pose3D result = pose.Clone();

        result.Translation.X = (float)position.Centroid.X;
        result.Translation.Z = (float)position.Centroid.Z;
        // Only the horizontal part of the heading axis is used.
        Vector3 axis = new Vector3((float)direction.Axis1.X, 0, (float)direction.Axis1.Z);

        // Flips the axis toward the side of camera Direction × Up it already leans to, so the
        // heading does not depend on which sign the fit gave the axis.
        int sign = Vector3.Dot(axis, Vector3.Cross(camera.Direction, camera.Up)) > 0
            ? 1
            : -1;

        // turn the root so that its x-axis follows the horizontal axis
        result.Rotations[0] = VectorAngles.RotationBetweenVectors(Vector3.UnitX, sign * axis);

        return result;
    }
}
