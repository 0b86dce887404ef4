// Stand-in for the GPU body-tracking SDK wrapper (NvARdotNet): runs no network and finds no body.
using System;
using System.Collections.Generic;

namespace NvARdotNet.Feature
{
    /// <summary>
    /// Detection of people's bounding boxes.
    /// </summary>
    public sealed class BodyDetection : IDisposable
    {
        public BodyDetection(int maxBoundingBoxCount)
        {
            MaxBoundingBoxCount = maxBoundingBoxCount;
        }

        public int MaxBoundingBoxCount { get; }

        public CudaStream CudaStream { get; set; }
        public string ModelDir { get; set; }
        public bool Temporal { get; set; }

        public Image InputImage { get; set; }

        public List<Rect> OutputBoundingBoxes { get; } = new List<Rect>();
        public List<float> OutputBoundingBoxConfidences { get; } = new List<float>();

        public void Load()
        {
        }

        /// <summary>
        /// The stand-in runs no network: no box is found.
        /// </summary>
        public void Run()
        {
            OutputBoundingBoxes.Clear();
            OutputBoundingBoxConfidences.Clear();
        }

        public void Dispose()
        {
        }
    }
}
