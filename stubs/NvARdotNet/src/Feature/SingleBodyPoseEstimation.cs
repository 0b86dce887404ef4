// Stand-in for the GPU body-tracking SDK wrapper (NvARdotNet): runs no network and finds no body.
using System;
using System.Numerics;

namespace NvARdotNet.Feature
{
    /// <summary>
    /// Body pose estimation of one person (34 keypoints).
    /// </summary>
    public sealed class SingleBodyPoseEstimation : IDisposable
    {
        public const int KeyPointCount = 34;

        public CudaStream CudaStream { get; set; }
        public ProcessingMode Mode { get; set; }
        public string ModelDir { get; set; }
        public bool Temporal { get; set; }
        public bool UseCudaGraph { get; set; }

        public Image InputImage { get; set; }
        public float InputFocalLength { get; set; }
        public Rect? InputBoundingBox { get; set; }

        public int OutputBodyCount { get; set; }
        public Rect? OutputBoundingBox { get; set; }
        public Vector2[] OutputKeyPoints { get; set; } = new Vector2[KeyPointCount];
        public Vector3[] OutputKeyPoints3D { get; set; } = new Vector3[KeyPointCount];
        public Quaternion[] OutputJointAngles { get; set; } = new Quaternion[KeyPointCount];
        public float[] OutputKeyPointConfidences { get; set; } = new float[KeyPointCount];

        public void Load()
        {
        }

        /// <summary>
        /// The stand-in runs no network: no body is found.
        /// </summary>
        public void Run()
        {
            OutputBodyCount = 0;
            OutputBoundingBox = null;
        }

        public void Dispose()
        {
        }
    }
}
