/*
 * Holds a 2D pose for one model: a bounding box plus per-joint pixel positions and confidences
 * sized to the model's joint count.
 */
using System;
using System.Numerics;

namespace brideRo
{
    public sealed class PoseData2
    {
        private readonly Vector2[] jointPositionsPx;
        private readonly float[] jointConfidences;

        public PoseData2(PoseModel model)
        {
            Model = model;

            jointPositionsPx = new Vector2[model.JointCount];
            jointConfidences = new float[model.JointCount];
        }

        public PoseModel Model { get; }

        public BoundingBox BoundingBox { get; set; }

        /// <summary>
        /// The arrays are exposed directly, so callers fill them in place.
        /// </summary>
        public Vector2[] JointPositionsPx { get => jointPositionsPx; }
        public float[] JointConfidences { get => jointConfidences; }

        /// <summary>
        /// Copies the joint arrays into new ones; the clone shares the same Model.
        /// </summary>
        public PoseData2 Clone()
        {
            var clone = new PoseData2(Model)
            {
                BoundingBox = this.BoundingBox
            };
            Array.Copy(this.jointPositionsPx, clone.jointPositionsPx, this.jointPositionsPx.Length);
            Array.Copy(this.jointConfidences, clone.jointConfidences, this.jointConfidences.Length);
            return clone;
        }
    }
}
