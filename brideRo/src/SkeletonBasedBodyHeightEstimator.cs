/*
 * Estimates body height from the 3D joint positions of a BodyNvar34 pose. It sums bone lengths
 * along fixed bone chains, divides each chain by the fraction of height it spans, and averages the
 * results. RegisterPose runs this for every pose. Unless checking is off, it drops values that are
 * NaN or outside the allowed range, passes accepted values to heightsStat and republishes
 * HeightEstimation from it. GetHeightEstimation is static and can be used without registering
 * poses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;

namespace brideRo
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = false)]
    [Obfuscation(Feature = "apply to member * when public: renaming", Exclude = true, ApplyToMembers = true)]
    public class SkeletonBasedBodyHeightEstimator
    {
        private double actualHeight;
        private readonly double scale;

        /// <summary>
        /// Both bounds are exclusive: 0.5 and 3.0 themselves are rejected.
        /// </summary>
        private const double MIN_HEIGHT = 0.5;
        private const double MAX_HEIGHT = 3.0;
        private readonly bool checkMaxMinHeight;

        /// <summary>
        /// Stays null until the first accepted estimate.
        /// </summary>
        public double? HeightEstimation { get; private set; }
        private readonly HeightStatistics heightsStat = new HeightStatistics();

        private enum ChainType
        {
            NeckToHand,
            PelvisToNose,
            PelvisToFoot,
        }

        /// <summary>
        /// Chain length as a fraction of full height; a pelvis-to-foot length of 0.935 divided by
        /// 0.55 gives 1.7.
        /// </summary>
        private static Dictionary<ChainType, double> LENGTH_TO_HEIGHTS_34 = new Dictionary<ChainType, double>
        {
            { ChainType.NeckToHand, 0.4 },
            { ChainType.PelvisToNose, 0.38 },
            { ChainType.PelvisToFoot, 0.55 },
        };

        public static readonly int[] UsedJointIndices = new[]
        {
            PoseModel.BodyNvar34.JointIndicies.Pelvis,
            PoseModel.BodyNvar34.JointIndicies.Torso,
            PoseModel.BodyNvar34.JointIndicies.Neck,
            PoseModel.BodyNvar34.JointIndicies.Nose,
            PoseModel.BodyNvar34.JointIndicies.LeftHip,
            PoseModel.BodyNvar34.JointIndicies.LeftKnee,
            PoseModel.BodyNvar34.JointIndicies.LeftAnkle,
            PoseModel.BodyNvar34.JointIndicies.RightHip,
            PoseModel.BodyNvar34.JointIndicies.RightKnee,
            PoseModel.BodyNvar34.JointIndicies.RightAnkle,
        };

        /// <summary>
        /// Final multiplier; at 1.0 it leaves the average unchanged.
        /// </summary>
        private const double HEIGHT_FACTOR_34 = 1.0;

        /// <summary>
        /// scale multiplies every chain length before it is divided by its fraction.
        /// </summary>
        public SkeletonBasedBodyHeightEstimator(bool checkMaxMinHeight = true, double scale = 1.0, double actualHeight = 1.7f)
        {
            this.checkMaxMinHeight = checkMaxMinHeight;
            this.actualHeight = actualHeight;
            this.scale = scale;
        }

        public void RegisterPose(PoseData3 pose3)
        {
            RegisterPoseBodyNvar34(pose3);
        }

        public static double GetHeightEstimation(PoseData3 pose3, double scale = 1.0)
        {
            // The numbers are bone indices into pose3.Model.Bones; each call returns the summed
            // length and the lowest bone confidence.
            var (pelvisToNose, pelvisToNoseWeight) = GetChainLengthAndWeight(pose3, scale, 2, 13, 14);

            var (rightLegLength, rightLegLengthWeight) = GetChainLengthAndWeight(pose3, scale, 0, 3, 5);

            var (leftLegLength, leftLegLengthWeight) = GetChainLengthAndWeight(pose3, scale, 1, 4, 6);

            // Confidence-weighted mean of both legs: lengths 0.9 and 0.95 with weights 0.8 and 0.2
            // give (0.72 + 0.19) / 1.0 = 0.91. When both weights are 0 this is NaN, and so is the
            // final height.
            var pelvisToLeg = (rightLegLength * rightLegLengthWeight + leftLegLength * leftLegLengthWeight) / (rightLegLengthWeight + leftLegLengthWeight);

            var heightEstimations = new[]
            {
                pelvisToNose / LENGTH_TO_HEIGHTS_34[ChainType.PelvisToNose],
                pelvisToLeg / LENGTH_TO_HEIGHTS_34[ChainType.PelvisToFoot]
            };

            // Plain mean of the two estimates, so 1.7 and 1.8 give 1.75.
            var avgHeight = heightEstimations.Average();

            return HEIGHT_FACTOR_34 * avgHeight;
        }

        private void RegisterPoseBodyNvar34(PoseData3 pose3)
        {
            var heightEstimation = GetHeightEstimation(pose3, this.scale);

            // With checking off, every value, NaN included, is registered.
            if (!checkMaxMinHeight || (!Double.IsNaN(heightEstimation) && heightEstimation > MIN_HEIGHT && heightEstimation < MAX_HEIGHT))
            {
                this.heightsStat.RegisterHeight(heightEstimation);
                this.HeightEstimation = this.heightsStat.MedianHeightEstimation;
            }
        }

        /// <summary>
        /// The weight is the lowest bone confidence and never exceeds 1, because it starts at 1.0.
        /// scale is applied once to the sum. No bones gives (0, 1).
        /// </summary>
        private static (double chainLength, double chainWeight) GetChainLengthAndWeight(PoseData3 pose3, double scale, params int[] boneIndices)
        {
            var chainLength = 0.0;
            var chainWeight = 1.0;

            for (var i = 0; i < boneIndices.Length; i++)
            {
                var (boneLength, boneWeight) = GetBoneLengthAndWeight(pose3, boneIndices[i]);
                chainLength += boneLength;
                chainWeight = Math.Min(boneWeight, chainWeight);
            }

            return (scale * chainLength, chainWeight);
        }

        /// <summary>
        /// True when each consecutive pair of bones shares at least one joint; fewer than two bones
        /// gives true.
        /// </summary>
        private static bool BonesAreChained(PoseModel poseModel, params int[] boneIndices)
        {
            for (var i = 1; i < boneIndices.Length; i++)
            {
                var currBone = poseModel.Bones[boneIndices[i - 1]];
                var nextBone = poseModel.Bones[boneIndices[i]];

                if (!(currBone.BegJointIndex == nextBone.BegJointIndex ||
                      currBone.BegJointIndex == nextBone.EndJointIndex ||
                      currBone.EndJointIndex == nextBone.BegJointIndex ||
                      currBone.EndJointIndex == nextBone.EndJointIndex))
                {
                    return false;
                }
            }

            return true;
        }

        private static (double boneLength, double boneWeight) GetBoneLengthAndWeight(PoseData3 pose3, int boneIndex)
        {
            var bone = pose3.Model.Bones[boneIndex];
            var boneLength = GetJointsDistance(pose3, bone.BegJointIndex, bone.EndJointIndex);
            // A bone is only as reliable as its less confident joint.
            var minWeight = Math.Min(pose3.JointConfidences[bone.BegJointIndex], pose3.JointConfidences[bone.EndJointIndex]);
            return (boneLength, minWeight);
        }

        private static double GetJointsDistance(PoseData3 pose3, int jointIndex1, int jointIndex2)
        {
            var p1 = pose3.JointPositionsM[jointIndex1];
            var p2 = pose3.JointPositionsM[jointIndex2];

            var d = p1 - p2;
            // Euclidean distance, widened from float to double.
            return d.Length();
        }

        /// <summary>
        /// Weighted mean that returns NaN whenever the total weight is at most 1; weights 0.4 and
        /// 0.5 sum to 0.9, so the result is NaN.
        /// </summary>
        private static double Average(double[] values, double[] weights)
        {
            var sum = 0.0;
            var sumW = 0.0;
            for (var i = 0; i < values.Length; i++)
            {
                var w = weights[i];
                sum += values[i] * w;
                sumW += w;
            }

            if (sumW <= 1)
            {
                return Double.NaN;
            }

            return sum / sumW;
        }
    }
}
