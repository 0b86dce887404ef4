/*
 * Builds synthetic test data: eight cameras copied from a base camera at fixed poses, and points
 * either drawn at random in a box or fixed at the corners of two nested boxes. The points are
 * projected through a chosen subset of cameras into a SampleStore, with optional uniform jitter on
 * poses and image coordinates. ParallelDispatcher splits frame or value arrays into contiguous
 * chunks, one per evaluator, so that evaluator i covers the same index range in both calls when
 * the arrays have equal length.
 */
using System;
using System.IO;
using SharpDX;
using evveTix.Optics;

// Synthetic camera rigs, points and their image observations.
public static class CameraRig
{
    // Default camera locations.
    public static evveTix.Optics.Camera[] BuildCameras(evveTix.Optics.Camera cameraBase)
    {
        // With every range zero, motionOffset returns before touching the Random, so null is never
        // used.
        return BuildCameras(cameraBase, null, 0f, 0f, 0f, 0f);
    }

    // Default camera locations, optionally jittered within the given ranges.
    public static evveTix.Optics.Camera[] BuildCameras(evveTix.Optics.Camera cameraBase, Random random, float posMotionRange, float rollMotionRange, float yawMotionRange, float pitchMotionRange)
    {
        // The indices 0 to 7 of this array are what CreateObservations expects in cameraIndices.
        evveTix.Optics.Camera[] cameras = new evveTix.Optics.Camera[8];
        // Arguments are roll, yaw, pitch in that order. Positions lie at z = 0, -5, -10, -3 or -8,
        // around the point regions, which centre near z = -5.
        cameras[0] = PlaceCamera(cameraBase, Vector3.Zero, 0f, 0f, 0f, random, posMotionRange, rollMotionRange, yawMotionRange, pitchMotionRange);
        cameras[1] = PlaceCamera(cameraBase, new Vector3(-5f,1f,-5f), 0f, 90f, 90f, random, posMotionRange, rollMotionRange, yawMotionRange, pitchMotionRange);
        cameras[2] = PlaceCamera(cameraBase, new Vector3(5f,0f,-5f), 0f, -90f, 0f, random, posMotionRange, rollMotionRange, yawMotionRange, pitchMotionRange);
        cameras[3] = PlaceCamera(cameraBase, new Vector3(0f,1f,-10f), 0f, 180f, 0f, random, posMotionRange, rollMotionRange, yawMotionRange, pitchMotionRange);
        cameras[4] = PlaceCamera(cameraBase, new Vector3(-3f,0f,-3f), 0f, 45f, 30f, random, posMotionRange, rollMotionRange, yawMotionRange, pitchMotionRange);
        cameras[5] = PlaceCamera(cameraBase, new Vector3(-3f,1f,-8f), 0f, 135f, 90f, random, posMotionRange, rollMotionRange, yawMotionRange, pitchMotionRange);
        cameras[6] = PlaceCamera(cameraBase, new Vector3(3f,0f,-3f), 0f, -45f, 0f, random, posMotionRange, rollMotionRange, yawMotionRange, pitchMotionRange);
        cameras[7] = PlaceCamera(cameraBase, new Vector3(3f,1f,-8f), 0f, -135f, 0f, random, posMotionRange, rollMotionRange, yawMotionRange, pitchMotionRange);
        return cameras;
    }

    // Copy of the base camera at the given position and angles, each optionally jittered.
    public static Camera PlaceCamera(Camera cameraBase, Vector3 position, float roll, float yaw, float pitch, Random random, float posMotionRange, float rollMotionRange, float yawMotionRange, float pitchMotionRange)
    {
        // Position and angles are set on the object Clone returns, not on cameraBase directly.
        Camera camera = cameraBase.Clone();
        Vector3 p = motionOffset(position, random, posMotionRange);
        // Each angle has its own range. Draws run position x, y, z, then roll, yaw, pitch, so a
        // seeded Random reproduces the same rig only if this order is kept.
        float m = motionOffset(roll, random, rollMotionRange), d = motionOffset(yaw, random, yawMotionRange), k = motionOffset(pitch, random, pitchMotionRange);
        camera.SetPositionAndRotationAngles(p, m, d, k);
        return camera;
    }

    private static Vector3 motionOffset(Vector3 v, Random random, float range)
    {
        // A zero range returns without drawing, so the Random's sequence is not advanced. For X =
        // 5 and range 0.5, x falls between 4.5 and 5.5.
        if (range == 0) return new Vector3(v.X, v.Y, v.Z);
        float x = RandomUtil.NextFloat(random, v.X - range, v.X + range);
        float y = RandomUtil.NextFloat(random, v.Y - range, v.Y + range);
        float z = RandomUtil.NextFloat(random, v.Z - range, v.Z + range);
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Scalar form of the same jitter: yaw 90 with range 10 yields a value between 80 and 100.
    /// </summary>
    private static float motionOffset(float v, Random random, float range)
    {
        if (range == 0) return v;
        return RandomUtil.NextFloat(random, v - range, v + range);
    }

    // Generate random points in space
    public static Vector4Value[] CreateRandomPoints(int count, Random randomSeed)
    {
        // Default region is x and y from -2 to 2, with z bounds given as -3 then -7.
        return CreateRandomPoints(count, randomSeed, -2f, 2f, -2f, 2f, -3f, -7f);
    }

    // Generate random points in space
    public static Vector4Value[] CreateRandomPoints(int count, Random random, float xminbound, float xmaxbound, float yminbound, float ymaxbound, float zminbound, float zmaxbound)
    {
        // A count of 0 gives an empty array, and a negative count throws when the array is
        // created.
        Vector4Value[] result = new Vector4Value[count];
        // Each point takes three draws, x then y then z, from the same Random.
        for (int i=0; i < count; i++)
        {
            double x = RandomUtil.NextDouble(random, xminbound, xmaxbound);
            double y = RandomUtil.NextDouble(random, yminbound, ymaxbound);
            double z = RandomUtil.NextDouble(random, zminbound, zmaxbound);
            // w is 1, so each point is a homogeneous position.
            result[i] = new Vector4Value(x, y, z, 1d);
        }
        return result;
    }
    
    // Corner points of two nested boxes.
    public static Vector4Value[] GetCubePoints()
    {
        // Sixteen points around the centre (0, 0, -5): the outer box has side 2 and the inner box
        // side 1. Each box lists its y = -1 face first and then its y = +1 face in the same corner
        // order, so point i and i + 4 share a vertical edge, and inner point i + 8 matches outer
        // point i.
        return new Vector4Value[]
        {
            // Outer box
            new Vector4Value(1f, -1f, -4f, 1f),
            new Vector4Value(1f, -1f, -6f, 1f),
            new Vector4Value(-1f, -1f, -6f, 1f),
            new Vector4Value(-1f, -1f, -4f, 1f),
            new Vector4Value(1f, 1f, -4f, 1f),
            new Vector4Value(1f, 1f, -6f, 1f),
            new Vector4Value(-1f, 1f, -6f, 1f),
            new Vector4Value(-1f, 1f, -4f, 1f),

            // Inside box
            new Vector4Value(0.5f, -0.5f, -4.5f, 1f),
            new Vector4Value(0.5f, -0.5f, -5.5f, 1f),
            new Vector4Value(-0.5f, -0.5f, -5.5f, 1f),
            new Vector4Value(-0.5f, -0.5f, -4.5f, 1f),
            new Vector4Value(0.5f, 0.5f, -4.5f, 1f),
            new Vector4Value(0.5f, 0.5f, -5.5f, 1f),
            new Vector4Value(-0.5f, 0.5f, -5.5f, 1f),
            new Vector4Value(-0.5f, 0.5f, -4.5f, 1f),
        };
    }

    // Observations of the points by the selected cameras
    public static SampleStore CreateObservations(int[] cameraIndices, evveTix.Optics.Camera[] cameras, Vector4Value[] points)
    {
        // Both noise ranges are zero, so the noise branch is skipped and the null Random is never
        // read.
        return CreateObservations(cameraIndices, cameras, points, null, 0f, 0f);
    }

    // Observations of the points by the selected cameras, with optional image noise
    public static SampleStore CreateObservations(int[] cameraIndices, evveTix.Optics.Camera[] cameras, Vector4Value[] points, Random seed, float imagexyRandomRange, float imageyRandomRange)
    {
        // Set correspondence embedding (one correspondence)
        Tuple<int,int>[] correspondenceEmbedding = new Tuple<int,int>[points.Length];
        // Each point i is paired with 0, giving one correspondence per point.
        for (int i=0; i < correspondenceEmbedding.Length; i++)
        {
            // Each point corresponds only to itself
            correspondenceEmbedding[i] = Tuple.Create(i, 0);
        }

        // The dataset has one view per selected index, so view i belongs to
        // cameras[cameraIndices[i]]. For indices {0, 3}, view 1 is camera 3.
        SampleStore dataset = new SampleStore(cameraIndices.Length, correspondenceEmbedding);
        SharpDX.Vector2[][] imagePointSets = new SharpDX.Vector2[cameraIndices.Length][];
        for (int i=0; i < cameraIndices.Length; i++)
        {
            imagePointSets[i] = new SharpDX.Vector2[dataset.GetEntryCount()];
            CameraViewport tempWorld = new CameraViewport(cameras[cameraIndices[i]]);
            for (int j=0; j < correspondenceEmbedding.Length; j++)
            {
                // Image point is the projection of the point into the camera
                SharpDX.Vector2 imagep = tempWorld.ProjectToScreen(points[j]);
                // Image noise
                if (imagexyRandomRange != 0 || imageyRandomRange != 0)
                {
                    // Noise is added when either range is nonzero; X uses imagexyRandomRange and Y
                    // uses imageyRandomRange, drawn in that order.
                    imagep = new SharpDX.Vector2(imagep.X + RandomUtil.NextFloat(seed, -imagexyRandomRange, imagexyRandomRange),
                        imagep.Y + RandomUtil.NextFloat(seed, -imageyRandomRange, imageyRandomRange));
                }
                imagePointSets[i][j] = imagep;
            }
            // Stores the possibly noisy image points together with their unprojection through the
            // same camera, so the unprojected data carry the noise too.
            dataset.SetViewData(i, imagePointSets[i], PointCloudMath.Unproject(imagePointSets[i], cameras[cameraIndices[i]]));
        }

        return dataset;
    }
}

internal sealed class ParallelDispatcher
{
    /// <summary>
    /// One evaluator per chunk; every evaluator is built on the same DeformerBase.
    /// </summary>
    ParallelEvaluator[] Taskers;

    public ParallelDispatcher(DeformerBase mocapMainThread)
    {
        int numbermainthreads, temp;
        System.Threading.ThreadPool.GetMinThreads(out numbermainthreads, out temp);
        int tmp, maxThreadsDontMess;
        System.Threading.ThreadPool.GetMaxThreads(out tmp, out maxThreadsDontMess);
        // At least 8 evaluators, or more when the thread pool's minimum worker count is higher.
        int count = Math.Max(numbermainthreads, 8);
        this.Taskers = new ParallelEvaluator[count];
        for (int i=0; i < Taskers.Length; i++)
        {
            this.Taskers[i] = new ParallelEvaluator(mocapMainThread);
        }
    }

    private int ThreadCapacity(int numberOfFrames)
    {
        // Ceiling division. 20 frames over 8 evaluators gives 20 / 8 = 2 with remainder 4, so 3.
        // Zero frames give 0.
        int result = (numberOfFrames) / this.Taskers.Length;
        if (numberOfFrames % this.Taskers.Length > 0)
        {
            result += 1;
        }
        return result;
    }

    public void ProcessItems(PoseStore[] frames)
    {
        int smallNumberOfFrames = this.ThreadCapacity(frames.Length);
        for (int i=0; i < this.Taskers.Length; i++)
        {
            // Chunk i starts at i * size. With 20 frames and size 3, evaluators 0 to 5 get 3 each
            // and evaluator 6 gets 2. For evaluator 7 the count is -1, so it is skipped.
            int c = Math.Min(smallNumberOfFrames, frames.Length - i * smallNumberOfFrames);
            if (c > 0) this.Taskers[i].Dispatch(frames, i * smallNumberOfFrames, c);
        }
    }

    public void ProcessValues(double[] d)
    {
        int smallNumberOfFrames = this.ThreadCapacity(d.Length);
        for (int i = 0; i < this.Taskers.Length; i++)
        {
            int c = Math.Min(smallNumberOfFrames, d.Length - i * smallNumberOfFrames);
            // Uses the same split as ProcessItems, so for equal lengths evaluator i collects into
            // the range it was dispatched.
            if (c > 0) this.Taskers[i].CollectResults(d, i * smallNumberOfFrames, c);
        }
    }
}
