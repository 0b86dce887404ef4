using System.Numerics;
using brideRo;
using Xunit;
using J = brideRo.PoseModel.BodyNvar34.JointIndicies;

namespace Tests.brideRo
{
    public class BodyHeightEstimationTests
    {
        /// <summary>
        /// A standing body 1.7 m tall times <paramref name="scale"/>: pelvis to nose 0.646 m, each leg
        /// (pelvis, hip, knee, ankle) 0.935 m.
        /// </summary>
        private static PoseData3 MakePose(float scale)
        {
            var pose = new PoseData3(PoseModels.BodyNvar34);
            void Set(int joint, float x, float y) => pose.JointPositionsM[joint] = scale * new Vector3(x, y, 0f);

            Set(J.Pelvis, 0f, 1f);
            Set(J.Torso, 0f, 1.3f);
            Set(J.Neck, 0f, 1.5f);
            Set(J.Nose, 0f, 1.646f);
            Set(J.RightHip, 0.1f, 1f);
            Set(J.RightKnee, 0.1f, 0.5f);
            Set(J.RightAnkle, 0.1f, 0.165f);
            Set(J.LeftHip, -0.1f, 1f);
            Set(J.LeftKnee, -0.1f, 0.5f);
            Set(J.LeftAnkle, -0.1f, 0.165f);

            for (var j = 0; j < pose.JointConfidences.Length; j++)
            {
                pose.JointConfidences[j] = 1f;
            }

            return pose;
        }

        [Fact]
        public void GetHeightEstimation_AveragesTorsoAndLegChains()
        {
            Assert.Equal(1.7, SkeletonBasedBodyHeightEstimator.GetHeightEstimation(MakePose(1f)), 3);
            Assert.Equal(3.4, SkeletonBasedBodyHeightEstimator.GetHeightEstimation(MakePose(1f), scale: 2.0), 3);
        }

        [Fact]
        public void GetHeightEstimation_WeighsLegsByTheirLeastConfidentJoint()
        {
            var pose = MakePose(1f);
            // A right leg twice as long that the estimator barely trusts.
            pose.JointPositionsM[J.RightAnkle] = new Vector3(0.1f, -0.67f, 0f);
            pose.JointConfidences[J.RightKnee] = 0f;

            Assert.Equal(1.7, SkeletonBasedBodyHeightEstimator.GetHeightEstimation(pose), 3);
        }

        [Fact]
        public void RegisterPose_ReportsTheMedianOfHeightsInRange()
        {
            var estimator = new SkeletonBasedBodyHeightEstimator();
            Assert.Null(estimator.HeightEstimation);

            estimator.RegisterPose(MakePose(2f)); // 3.4 m: out of range, dropped
            Assert.Null(estimator.HeightEstimation);

            estimator.RegisterPose(MakePose(1.1f));
            estimator.RegisterPose(MakePose(0.9f));
            estimator.RegisterPose(MakePose(1f));

            Assert.Equal(1.7, estimator.HeightEstimation.Value, 3);
        }

        [Fact]
        public void RegisterPose_ScalesPositionsIntoMetres()
        {
            // Positions in millimetres, as the skeleton calibration gives them.
            var estimator = new SkeletonBasedBodyHeightEstimator(scale: 0.001);
            estimator.RegisterPose(MakePose(1000f));

            Assert.Equal(1.7, estimator.HeightEstimation.Value, 3);
        }

        [Fact]
        public void HeightStatistics_WhenFullDropsTheExtremes()
        {
            var statistics = new HeightStatistics();
            for (var i = 1; i <= 10000; i++)
            {
                statistics.RegisterHeight(i);
            }

            // 1 and 10000 are dropped, leaving 2..9999 and 0.5: 9999 values whose middle one is 5000.
            statistics.RegisterHeight(0.5);
            Assert.Equal(5000.0, statistics.MedianHeightEstimation);
        }
    }
}
