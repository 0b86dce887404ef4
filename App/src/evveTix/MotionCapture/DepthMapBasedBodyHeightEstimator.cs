/*
 * Estimates body height from depth frames. Each frame's tracked pose and floor plane go to a
 * nested validator, which rejects frames unless the pelvis is upright, at least one leg is
 * straight with its ankle near the floor, and pelvis, torso and neck are barely rotated. For
 * accepted frames the validator steps across the depth map from the projected nose pixel until
 * depth runs out, maps the last pixel with depth back to camera space, and measures that point's
 * distance to the floor. Each distance feeds a running statistic whose value becomes the published
 * estimate. UpdateFrame must run before the validator's other calls for each frame.
 */
using System;
using System.Linq;
using SharpDX;
using brideRo;
using zalleLixMath;
using Vector3 = SharpDX.Vector3;
using Plane = zalleLixMath.Plane;

namespace evveTix.MotionCapture
{
    public sealed class DepthMapBasedBodyHeightEstimator
    {
        private readonly PoseValidator helper;
        private readonly HeightStatistics heightStatistics = new HeightStatistics();

        /// <summary>
        /// Stays null until the first frame yields a measured distance; after that it holds the
        /// statistic's latest value.
        /// </summary>
        private double? heightEstimation;

        public DepthMapBasedBodyHeightEstimator(PoseModelId poseModelId)
        {
            this.helper = new PoseValidator(poseModelId);
        }

        public double? HeightEstimation
        {
            get { return this.heightEstimation; }
            private set
            {
                this.heightEstimation = value;
            }
        }

        /// <summary>
        /// The validator must receive the new pose and plane first, since validation and
        /// measurement both read its stored frame. Rejected frames and frames with no measurable
        /// head top leave the estimate unchanged.
        /// </summary>
        public void RegisterDepthMap(IPointTracker depthFrameMapper, Plane floor, PoseData3 trackedPose)
        {
            this.helper.UpdateFrame(trackedPose, floor);

            if (!this.helper.IsValidPose())
                return;

            float? maxDistance = this.helper.EstimateBodyHeight(depthFrameMapper);
            if (maxDistance.HasValue)
            {
                this.heightStatistics.RegisterHeight(maxDistance.Value);
                this.HeightEstimation = this.heightStatistics.MaxHalfMedianEstimation;
            }
        }

        #region helper class

        private sealed class PoseValidator
        {
            private readonly int[] jointIndicesForHipHeadAngleHeightCorrection;
            private PoseData3 currentPose;
            private Plane currentPlane;
            private double currentPoseBasedHeightEstimation;

            public PoseValidator(PoseModelId poseModelId)
            {
                // Only the NVAR34 body model is accepted, because every joint index used below
                // comes from that model.
                if (poseModelId != PoseModelIds.BodyNvar34)
                    throw new ArgumentException("The ground estimation method restricts the pose types. Use NVAR34!");

                this.jointIndicesForHipHeadAngleHeightCorrection = new int[]
                    {
                        PoseModel.BodyNvar34.JointIndicies.Pelvis,
                        PoseModel.BodyNvar34.JointIndicies.Torso,
                        PoseModel.BodyNvar34.JointIndicies.Neck
                    };
            }

            private static readonly float MaxUprightTiltY = MathUtil.DegreesToRadians(5.0f);
            private static readonly float MaxMaturePoseJointTilt = MathUtil.DegreesToRadians(3.0f); // that uses pelvis, torso and neck.
            private static readonly float MaxMaturePoseHandTilt = MathUtil.DegreesToRadians(5.0f);
            private const float MaximumAnkleHeightM = 0.05f;
            private const float MaximumHead2HipAngleHeightCorrection = 0.13f;

            public void UpdateFrame(PoseData3 pose, Plane plane)
            {
                this.currentPose = pose;
                this.currentPlane = plane;
                // Skeleton-based height for this frame, which scales the ankle-height and
                // head-distance tolerances below.
                this.currentPoseBasedHeightEstimation = SkeletonBasedBodyHeightEstimator.GetHeightEstimation(pose, 1);
            }

            public System.Numerics.Vector3 GetJointPosition(int index)
            {
                this.ThrowIfNoCurrentPose();
                return this.currentPose.JointPositionsM[index];
            }

            public bool IsValidPose()
            {
                this.ThrowIfNoCurrentPose();

                // Rotates the unit Y axis by the pelvis rotation and rejects the frame when it
                // deviates from the floor normal by more than 5 degrees.
                if (VectorAngles.AngleBetween(SharpDX.Vector3.Transform(SharpDX.Vector3.UnitY, VectorConversions.ToSharpDXQuaternion(this.currentPose.JointRotations[PoseModel.BodyNvar34.JointIndicies.Pelvis])), VectorConversions.ToSharpDXVector3(this.currentPlane.Normal)) > PoseValidator.MaxUprightTiltY)
                    return false;

                // The frame is rejected only when both legs fail, so one leg that passes is
                // enough.
                if (!this.AreLowerLimbsInExpectedPose(PoseModel.BodyNvar34.JointIndicies.LeftHip,
                                                      PoseModel.BodyNvar34.JointIndicies.LeftKnee,
                                                      PoseModel.BodyNvar34.JointIndicies.LeftAnkle)
                    && !this.AreLowerLimbsInExpectedPose(PoseModel.BodyNvar34.JointIndicies.RightHip,
                                                         PoseModel.BodyNvar34.JointIndicies.RightKnee,
                                                         PoseModel.BodyNvar34.JointIndicies.RightAnkle))
                {
                    return false;
                }
                // Passes only if none of pelvis, torso or neck is rotated more than 3 degrees from
                // identity.
                return !this.IsInManPose(this.jointIndicesForHipHeadAngleHeightCorrection);
            }

            /// <summary>
            /// A leg passes when its hip and knee rotations stay within 5 degrees of identity and
            /// its ankle lies less than 5 percent of the skeleton height from the floor. For a 1.8
            /// m skeleton, the ankle must be under 0.09 m from the plane.
            /// </summary>
            private bool AreLowerLimbsInExpectedPose(int hip, int knee, int ankle)
            {
                if (this.IsNonRigidLimb(hip) || this.IsNonRigidLimb(knee))
                    return false;
                return this.GetOrthogonalDistanceFromPlane(this.currentPose.JointPositionsM[ankle]) < PoseValidator.MaximumAnkleHeightM * this.currentPoseBasedHeightEstimation;
            }

            private bool IsNonRigidLimb(int jointIndex)
            {
                return this.IsTiltExceedingThreshold(jointIndex, PoseValidator.MaxMaturePoseHandTilt);
            }

            private bool IsInManPose(int[] jointIndicies)
            {
                return jointIndicies.Any(x => this.IsInManPose(x));
            }

            private bool IsInManPose(int jointIndex)
            {
                return this.IsTiltExceedingThreshold(jointIndex, PoseValidator.MaxMaturePoseJointTilt);
            }

            /// <summary>
            /// Measures the angle between the joint rotation and identity, so every threshold
            /// applies to absolute joint orientation.
            /// </summary>
            private bool IsTiltExceedingThreshold(int jointIndex, float tiltThreshold)
            { 
                return QuaternionMath.Angle(SharpDX.Quaternion.Identity, VectorConversions.ToSharpDXQuaternion(this.currentPose.JointRotations[jointIndex])) > tiltThreshold;
            }

            public float? EstimateBodyHeight(IPointTracker depthFrameMapper)
            {
                Vector3 noseCoordinatesM = VectorConversions.ToSharpDXVector3(this.GetJointPosition(PoseModel.BodyNvar34.JointIndicies.Nose));
                Vector2? noseCoordinates = depthFrameMapper.GetTrackingSession().GetDepthProjection().ProjectToDepthMap(noseCoordinatesM);

                // Sets the pixel step direction from the floor normal's X and Y components,
                // normalized so each step moves one pixel's length.
                var denseRaster = new Vector2((float)this.currentPlane.Normal.X, (float)this.currentPlane.Normal.Y);
                denseRaster.Normalize();

                if (noseCoordinates.HasValue)
                {
                    Vector2 pixelOnHighPlane = noseCoordinates.Value;
                    Vector2 lastValidPixel = pixelOnHighPlane;
                    // Walks from the nose pixel until a pixel has no depth. lastValidPixel keeps
                    // the final pixel that had depth, or the nose pixel itself if even that had
                    // none.
                    while (depthFrameMapper.MeasureDepth(pixelOnHighPlane).HasValue)
                    {
                        lastValidPixel = pixelOnHighPlane;
                        pixelOnHighPlane += denseRaster;
                    }

                    Vector3? pointOnDepthCameraM = depthFrameMapper.MapFromDepthPerspectiveToDepthCamera(lastValidPixel);
                    // Accepts the found point only if it lies within 13 percent of the skeleton
                    // height from the nose. For a 1.8 m skeleton that limit is 0.234 m, and
                    // farther points yield null.
                    double maxProjection = this.currentPoseBasedHeightEstimation * PoseValidator.MaximumHead2HipAngleHeightCorrection;
                    if (pointOnDepthCameraM.HasValue && (pointOnDepthCameraM.Value - noseCoordinatesM).Length() < maxProjection)
                        return this.GetOrthogonalDistanceFromPlane(
                            VectorConversions.ToNumericsVector3(pointOnDepthCameraM.Value));
                }
                // Null also results when the nose cannot be projected into the depth map or the
                // last pixel cannot be mapped back to camera space.
                return null;
            }

            private float GetOrthogonalDistanceFromPlane(System.Numerics.Vector3 point)
            {
                // Takes the length between the point and its projection onto the floor plane, so
                // the result is never negative on either side of the plane.
                return (point - NumericsExtensions.ToNumerics(this.currentPlane.Project(GeometryExtensions.ToVector3d(point)))).Length();
            }

            private void ThrowIfNoCurrentPose()
            {
                // Guards calls made before UpdateFrame has supplied a pose.
                if (this.currentPose == null)
                    throw new InvalidOperationException("No current pose available!");
            }
        }

        #endregion
    }
}
