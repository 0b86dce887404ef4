/*
 * Holds a 3D pose for one model, with per-joint positions, rotations and confidences sized to its
 * joint count, plus checks for untracked joints and usable rotations. Callers fill the exposed
 * arrays in place; Clone and CopyTo duplicate their contents.
 */
using System;
using System.Linq;
using System.Numerics;

namespace brideRo
{
    public sealed class PoseData3
    {
        private readonly Vector3[] jointPositionsM;
        private readonly Quaternion[] jointRotations;
        private readonly float[] jointConfidences;

        public PoseData3(PoseModel model)
        {
            Model = model;

            jointPositionsM = new Vector3[model.JointCount];
            jointRotations = new Quaternion[model.JointCount];
            jointConfidences = new float[model.JointCount];
        }

        public PoseModel Model { get; }

        public Vector3[] JointPositionsM { get => jointPositionsM; }
        public float[] JointConfidences { get => jointConfidences; }
        public Quaternion[] JointRotations { get => jointRotations; }

        public static bool IsValidPosition(Vector3 position)
        {
            return !(float.IsNaN(position.X) || float.IsNaN(position.Y) || float.IsNaN(position.Z));
        }

        /// <summary>
        /// Rotations play no part here; a new pose, whose confidences start at zero, reports
        /// untracked joints.
        /// </summary>
        public bool ContainsUntrackedJoints
        {
            get
            {
                return jointConfidences.Any(conf => conf <= 0) || jointPositionsM.Any(pos => !IsValidPosition(pos));
            }
        }

        public PoseData3 Clone()
        {
            var clone = new PoseData3(Model);
            CopyTo(clone);
            return clone;
        }

        /// <summary>
        /// Copies only the arrays and keeps the destination's Model; a destination with shorter
        /// arrays makes Array.Copy throw.
        /// </summary>
        public void CopyTo(PoseData3 dstPose)
        {
            Array.Copy(this.jointPositionsM, dstPose.jointPositionsM, this.jointPositionsM.Length);
            Array.Copy(this.jointRotations, dstPose.jointRotations, this.jointRotations.Length);
            Array.Copy(this.jointConfidences, dstPose.jointConfidences, this.jointConfidences.Length);
        }

        /// <summary>
        /// The zero quaternion that fills a new array fails the length test, so a fresh pose has no
        /// valid rotations until they are written.
        /// </summary>
        public static bool IsValidRotation(Quaternion rotation)
        {
            return !(float.IsNaN(rotation.X) || float.IsNaN(rotation.Y) || float.IsNaN(rotation.Z) || float.IsNaN(rotation.W) || rotation.LengthSquared() <= float.Epsilon);
        }

        public bool HasValidRotations
        {
            get
            {
                return jointRotations.All(r => IsValidRotation(r));
            }
        }
    }
}
