using System;
using brideRo;
using NvARdotNet;
using NvARdotNet.Feature;
using SharpDX.Toolkit.Graphics;
using Xunit;

namespace Tests.brideRo
{
    public class BoxTrackerTests
    {
        /// <summary>
        /// Reaches the base class's conversion of the detector's output.
        /// </summary>
        private sealed class Probe : BoxTrackerBase
        {
            public Probe(BoxTrackingOptions options) : base(options, new CameraParameters[0])
            {
            }

            public BodyDetection Feature() => CreateFeature(new CudaStream());

            public static BoxOutput Output(BodyDetection feature) => GetOutput(feature);

            public static bool IsJunk(BoxOutput output) => DetectJunkOutput(output);

            public override bool TryEnqueue(Texture2DBase inputTexture, int cameraIndex) => throw new NotSupportedException();

            public override bool TryPopResult(out BoxOutput output, int timeoutMs = -1) => throw new NotSupportedException();

            public override void Dispose()
            {
            }
        }

        private static BodyDetection Detection(int maxBoxes, int boxes)
        {
            var feature = new Probe(new BoxTrackingOptions { MaxBoundingBoxesCount = maxBoxes, ModelDir = "models" }).Feature();
            for (var n = 0; n < boxes; n++)
            {
                feature.OutputBoundingBoxes.Add(new Rect { X = n, Y = 2 * n, Width = 10, Height = 20 });
                feature.OutputBoundingBoxConfidences.Add(0.5f + n / 10f);
            }

            return feature;
        }

        [Fact]
        public void GetOutput_ConvertsBoxesUpToTheMaximum()
        {
            var output = Probe.Output(Detection(maxBoxes: 2, boxes: 2));
            Assert.Equal(new[] { new BoundingBox { X = 0, Y = 0, Width = 10, Height = 20 }, new BoundingBox { X = 1, Y = 2, Width = 10, Height = 20 } }, output.BoundingBoxes);
            Assert.Equal(new[] { 0.5f, 0.6f }, output.BoundingBoxConfidences);

            var truncated = Probe.Output(Detection(maxBoxes: 2, boxes: 3));
            Assert.Equal(output.BoundingBoxes, truncated.BoundingBoxes);
            Assert.Equal(output.BoundingBoxConfidences, truncated.BoundingBoxConfidences);

            var none = Probe.Output(Detection(maxBoxes: 2, boxes: 0));
            Assert.Empty(none.BoundingBoxes);
            Assert.Empty(none.BoundingBoxConfidences);
        }

        [Fact]
        public void DetectJunkOutput_FlagsWildConfidencesAndLostBoxes()
        {
            Assert.False(Probe.IsJunk(Probe.Output(Detection(maxBoxes: 2, boxes: 2))));

            var wildConfidence = Detection(maxBoxes: 2, boxes: 1);
            wildConfidence.OutputBoundingBoxConfidences[0] = float.PositiveInfinity;
            Assert.True(Probe.IsJunk(Probe.Output(wildConfidence)));

            var lostBox = Detection(maxBoxes: 2, boxes: 1);
            lostBox.OutputBoundingBoxes[0] = new Rect { X = float.NaN, Y = float.NaN, Width = float.NaN, Height = float.NaN };
            Assert.True(Probe.IsJunk(Probe.Output(lostBox)));
        }
    }
}
