/*
 * Base for trackers that take camera textures and return detected body bounding boxes with
 * confidences. Derived trackers enqueue a frame and later pop a result, while the shared code here
 * builds the configured BodyDetection feature, turns its output into a BoxOutput and flags outputs
 * whose values look broken.
 */
using NvARdotNet;
using NvARdotNet.Feature;
using SharpDX.Toolkit.Graphics;
using System.Linq;

namespace brideRo
{
    public abstract class BoxTrackerBase : TrackerBase
    {
        public BoxTrackingOptions Options { get; }

        protected BoxTrackerBase(BoxTrackingOptions options, CameraParameters[] parametersOfCameras) : base(parametersOfCameras)
        {
            Options = options;
        }

        public abstract bool TryEnqueue(Texture2DBase inputTexture, int cameraIndex);

        public abstract bool TryPopResult(out BoxOutput output, int timeoutMs = -1);

        /// <summary>
        /// Builds a detector from Options, with temporal mode off, bound to the given CUDA stream;
        /// the caller still has to load it and set its input image.
        /// </summary>
        protected BodyDetection CreateFeature(CudaStream cudaStream)
        {
            return new BodyDetection(Options.MaxBoundingBoxesCount)
            {
                CudaStream = cudaStream,
                ModelDir = Options.ModelDir,
                Temporal = false
            };
        }

        /// <summary>
        /// Copies the detector's boxes and confidences into new arrays, capped at
        /// MaxBoundingBoxCount: with a limit of 4 and 6 reported boxes, only indexes 0 to 3 are
        /// kept. No detections gives empty arrays rather than null.
        /// </summary>
        protected static BoxOutput GetOutput(BodyDetection feature)
        {
            if (feature.OutputBoundingBoxes.Count == 0)
            {
                return new BoxOutput { BoundingBoxes = new BoundingBox[0], BoundingBoxConfidences = new float[0] };
            }

            if (feature.OutputBoundingBoxes.Count <= feature.MaxBoundingBoxCount)
            {
                return new BoxOutput
                {
                    BoundingBoxes = feature.OutputBoundingBoxes.ToArray().Select(b => ToBoundingBox(b)).ToArray(),
                    BoundingBoxConfidences = feature.OutputBoundingBoxConfidences.ToArray()
                };
            }
            else
            {
                var boundingBoxes = new BoundingBox[feature.MaxBoundingBoxCount];
                var boundingBoxConfidences = new float[feature.MaxBoundingBoxCount];

                for (int n = 0; n < boundingBoxes.Length; ++n)
                {
                    boundingBoxes[n] = ToBoundingBox(feature.OutputBoundingBoxes[n]);
                    boundingBoxConfidences[n] = feature.OutputBoundingBoxConfidences[n];
                }

                return new BoxOutput { BoundingBoxes = boundingBoxes, BoundingBoxConfidences = boundingBoxConfidences };
            }
        }

        /// <summary>
        /// Flags any confidence that is NaN, infinite or outside -0.1 to 1.1, or any box whose four
        /// fields are all NaN; a box with only some NaN fields passes. A null output or null arrays
        /// count as not junk.
        /// </summary>
        protected static bool DetectJunkOutput(BoxOutput output)
        {
            return (output != null && output.BoundingBoxConfidences != null && output.BoundingBoxConfidences.Any(c => float.IsNaN(c) || float.IsInfinity(c) || c < -0.1f || c > 1.1f)) ||
                (output != null && output.BoundingBoxes != null && output.BoundingBoxes.Any(b => float.IsNaN(b.X) && float.IsNaN(b.Y) && float.IsNaN(b.Width) && float.IsNaN(b.Height)));
        }
    }
}
