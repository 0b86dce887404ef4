/*
 * Holds one frame's detected boxes and their confidences, matched by index.
 */
using NvARdotNet;

namespace brideRo
{
    public class BoxOutput
    {
        public BoundingBox[] BoundingBoxes { get; internal set; }
        public float[] BoundingBoxConfidences { get; internal set; }
    }
}
