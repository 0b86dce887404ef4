using System;
using System.Collections.Generic;
using System.Linq;

namespace brideRo
{
    /// <summary>
    /// A joint set: the number of joints and the bones that join them. The nested classes name the
    /// joint indices of each model; the instances are in <see cref="PoseModels"/>.
    /// </summary>
    public sealed class PoseModel
    {
        public PoseModel(PoseModelId id, int jointCount, IReadOnlyList<Bone> bones)
        {
            Id = id;
            JointCount = jointCount;
            Bones = bones;
        }

        public PoseModelId Id { get; }

        public int JointCount { get; }

        public IReadOnlyList<Bone> Bones { get; }

        public struct Bone
        {
            public Bone(int begJointIndex, int endJointIndex)
            {
                BegJointIndex = begJointIndex;
                EndJointIndex = endJointIndex;
            }

            public int BegJointIndex { get; }
            public int EndJointIndex { get; }
        }

        private static Bone[] ToBones(params (int beg, int end)[] pairs)
        {
            return pairs.Select((p) => new Bone(p.beg, p.end)).ToArray();
        }

        /// <summary>
        /// The 34 keypoints of the body pose estimation SDK.
        /// </summary>
        public static class BodyNvar34
        {
            public static class JointIndicies
            {
                public const int Pelvis = 0;
                public const int LeftHip = 1;
                public const int RightHip = 2;
                public const int Torso = 3;
                public const int LeftKnee = 4;
                public const int RightKnee = 5;
                public const int Neck = 6;
                public const int LeftAnkle = 7;
                public const int RightAnkle = 8;
                public const int LeftBigToe = 9;
                public const int RightBigToe = 10;
                public const int LeftSmallToe = 11;
                public const int RightSmallToe = 12;
                public const int LeftHeel = 13;
                public const int RightHeel = 14;
                public const int Nose = 15;
                public const int LeftEye = 16;
                public const int RightEye = 17;
                public const int LeftEar = 18;
                public const int RightEar = 19;
                public const int LeftShoulder = 20;
                public const int RightShoulder = 21;
                public const int LeftElbow = 22;
                public const int RightElbow = 23;
                public const int LeftWrist = 24;
                public const int RightWrist = 25;
                public const int LeftPinkyKnuckle = 26;
                public const int RightPinkyKnuckle = 27;
                public const int LeftMiddleTip = 28;
                public const int RightMiddleTip = 29;
                public const int LeftIndexKnuckle = 30;
                public const int RightIndexKnuckle = 31;
                public const int LeftThumbTip = 32;
                public const int RightThumbTip = 33;
            }

            public const int JointCount = 34;

            public static bool IsLeftToe(int jointIndex)
            {
                return jointIndex == JointIndicies.LeftBigToe || jointIndex == JointIndicies.LeftSmallToe;
            }

            public static bool IsRightToe(int jointIndex)
            {
                return jointIndex == JointIndicies.RightBigToe || jointIndex == JointIndicies.RightSmallToe;
            }

            /// <summary>
            /// Bone order is relied on by <see cref="SkeletonBasedBodyHeightEstimator"/>: 0/3/5 and
            /// 1/4/6 are the leg chains, 2/13/14 the pelvis-to-nose chain.
            /// </summary>
            internal static PoseModel Create()
            {
                return new PoseModel(PoseModelIds.BodyNvar34, JointCount, ToBones(
                    (JointIndicies.Pelvis, JointIndicies.RightHip),
                    (JointIndicies.Pelvis, JointIndicies.LeftHip),
                    (JointIndicies.Pelvis, JointIndicies.Torso),
                    (JointIndicies.RightHip, JointIndicies.RightKnee),
                    (JointIndicies.LeftHip, JointIndicies.LeftKnee),
                    (JointIndicies.RightKnee, JointIndicies.RightAnkle),
                    (JointIndicies.LeftKnee, JointIndicies.LeftAnkle),
                    (JointIndicies.RightAnkle, JointIndicies.RightBigToe),
                    (JointIndicies.LeftAnkle, JointIndicies.LeftBigToe),
                    (JointIndicies.RightAnkle, JointIndicies.RightSmallToe),
                    (JointIndicies.LeftAnkle, JointIndicies.LeftSmallToe),
                    (JointIndicies.RightAnkle, JointIndicies.RightHeel),
                    (JointIndicies.LeftAnkle, JointIndicies.LeftHeel),
                    (JointIndicies.Torso, JointIndicies.Neck),
                    (JointIndicies.Neck, JointIndicies.Nose),
                    (JointIndicies.Nose, JointIndicies.RightEye),
                    (JointIndicies.Nose, JointIndicies.LeftEye),
                    (JointIndicies.RightEye, JointIndicies.RightEar),
                    (JointIndicies.LeftEye, JointIndicies.LeftEar),
                    (JointIndicies.Neck, JointIndicies.RightShoulder),
                    (JointIndicies.Neck, JointIndicies.LeftShoulder),
                    (JointIndicies.RightShoulder, JointIndicies.RightElbow),
                    (JointIndicies.LeftShoulder, JointIndicies.LeftElbow),
                    (JointIndicies.RightElbow, JointIndicies.RightWrist),
                    (JointIndicies.LeftElbow, JointIndicies.LeftWrist),
                    (JointIndicies.RightWrist, JointIndicies.RightPinkyKnuckle),
                    (JointIndicies.LeftWrist, JointIndicies.LeftPinkyKnuckle),
                    (JointIndicies.RightWrist, JointIndicies.RightMiddleTip),
                    (JointIndicies.LeftWrist, JointIndicies.LeftMiddleTip),
                    (JointIndicies.RightWrist, JointIndicies.RightIndexKnuckle),
                    (JointIndicies.LeftWrist, JointIndicies.LeftIndexKnuckle),
                    (JointIndicies.RightWrist, JointIndicies.RightThumbTip),
                    (JointIndicies.LeftWrist, JointIndicies.LeftThumbTip)));
            }
        }

        /// <summary>
        /// The 25 joints of the depth sensor's body tracking.
        /// </summary>
        public static class Kinect2
        {
            public const int JointCount = 25;

            internal static PoseModel Create()
            {
                return new PoseModel(PoseModelIds.Kinect2, JointCount, ToBones(
                    (3, 2), (2, 20), (20, 4), (4, 5), (5, 6), (6, 7), (7, 21), (6, 22),
                    (20, 8), (8, 9), (9, 10), (10, 11), (11, 23), (10, 24),
                    (20, 1), (1, 0),
                    (0, 12), (12, 13), (13, 14), (14, 15),
                    (0, 16), (16, 17), (17, 18), (18, 19)));
            }
        }

        /// <summary>
        /// The joints of the mocap character, in its bone order; indices 25 to 34 are the finger
        /// joints (five per hand).
        /// </summary>
        public static class MocapCharacter
        {
            public static class JointIndicies
            {
                public const int Hip = 0;
                public const int LowerSpine = 1;
                public const int MiddleSpine = 2;
                public const int Chest = 3;
                public const int Neck = 4;
                public const int Head = 5;
                public const int EffectorHead = 6;
                public const int LClavicle = 7;
                public const int LShoulder = 8;
                public const int LForearm = 9;
                public const int LHand = 10;
                public const int RClavicle = 11;
                public const int RShoulder = 12;
                public const int RForearm = 13;
                public const int RHand = 14;
                public const int LThigh = 15;
                public const int LShin = 16;
                public const int LFoot = 17;
                public const int LToe = 18;
                public const int EffectorLToe = 19;
                public const int RThigh = 20;
                public const int RShin = 21;
                public const int RFoot = 22;
                public const int RToe = 23;
                public const int EffectorRToe = 24;
            }

            public const int JointCount = 35;

            /// <summary>
            /// First of the five finger joints of each hand.
            /// </summary>
            private const int LFingers = 25;
            private const int RFingers = 30;

            /// <summary>
            /// Counterparts in the 34-keypoint model; the head effector stands for the ear, as in the
            /// retargeter's bone pairs.
            /// </summary>
            private static readonly Dictionary<int, int> ToBodyNvar34 = new Dictionary<int, int>
            {
                { JointIndicies.Hip, BodyNvar34.JointIndicies.Pelvis },
                { JointIndicies.MiddleSpine, BodyNvar34.JointIndicies.Torso },
                { JointIndicies.Neck, BodyNvar34.JointIndicies.Neck },
                { JointIndicies.EffectorHead, BodyNvar34.JointIndicies.LeftEar },
                { JointIndicies.LShoulder, BodyNvar34.JointIndicies.LeftShoulder },
                { JointIndicies.LForearm, BodyNvar34.JointIndicies.LeftElbow },
                { JointIndicies.LHand, BodyNvar34.JointIndicies.LeftWrist },
                { JointIndicies.RShoulder, BodyNvar34.JointIndicies.RightShoulder },
                { JointIndicies.RForearm, BodyNvar34.JointIndicies.RightElbow },
                { JointIndicies.RHand, BodyNvar34.JointIndicies.RightWrist },
                { JointIndicies.LThigh, BodyNvar34.JointIndicies.LeftHip },
                { JointIndicies.LShin, BodyNvar34.JointIndicies.LeftKnee },
                { JointIndicies.LFoot, BodyNvar34.JointIndicies.LeftAnkle },
                { JointIndicies.EffectorLToe, BodyNvar34.JointIndicies.LeftBigToe },
                { JointIndicies.RThigh, BodyNvar34.JointIndicies.RightHip },
                { JointIndicies.RShin, BodyNvar34.JointIndicies.RightKnee },
                { JointIndicies.RFoot, BodyNvar34.JointIndicies.RightAnkle },
                { JointIndicies.EffectorRToe, BodyNvar34.JointIndicies.RightBigToe },
            };

            public static IJointIndexMapper CreateMapperTo(PoseModelId dstPoseModelId)
            {
                if (dstPoseModelId == PoseModelIds.BodyNvar34)
                {
                    return new JointIndexMapper(PoseModelIds.MocapCharacter, dstPoseModelId, ToBodyNvar34);
                }

                if (dstPoseModelId == PoseModelIds.MocapCharacter)
                {
                    return new JointIndexMapper(PoseModelIds.MocapCharacter, dstPoseModelId, Enumerable.Range(0, JointCount).ToDictionary((i) => i));
                }

                throw new NotSupportedException(dstPoseModelId.ToString());
            }

            internal static PoseModel Create()
            {
                var bones = new List<(int, int)>
                {
                    (JointIndicies.Hip, JointIndicies.LowerSpine),
                    (JointIndicies.LowerSpine, JointIndicies.MiddleSpine),
                    (JointIndicies.MiddleSpine, JointIndicies.Chest),
                    (JointIndicies.Chest, JointIndicies.Neck),
                    (JointIndicies.Neck, JointIndicies.Head),
                    (JointIndicies.Head, JointIndicies.EffectorHead),
                    (JointIndicies.Chest, JointIndicies.LClavicle),
                    (JointIndicies.LClavicle, JointIndicies.LShoulder),
                    (JointIndicies.LShoulder, JointIndicies.LForearm),
                    (JointIndicies.LForearm, JointIndicies.LHand),
                    (JointIndicies.Chest, JointIndicies.RClavicle),
                    (JointIndicies.RClavicle, JointIndicies.RShoulder),
                    (JointIndicies.RShoulder, JointIndicies.RForearm),
                    (JointIndicies.RForearm, JointIndicies.RHand),
                    (JointIndicies.Hip, JointIndicies.LThigh),
                    (JointIndicies.LThigh, JointIndicies.LShin),
                    (JointIndicies.LShin, JointIndicies.LFoot),
                    (JointIndicies.LFoot, JointIndicies.LToe),
                    (JointIndicies.LToe, JointIndicies.EffectorLToe),
                    (JointIndicies.Hip, JointIndicies.RThigh),
                    (JointIndicies.RThigh, JointIndicies.RShin),
                    (JointIndicies.RShin, JointIndicies.RFoot),
                    (JointIndicies.RFoot, JointIndicies.RToe),
                    (JointIndicies.RToe, JointIndicies.EffectorRToe),
                };

                for (var f = 0; f < 5; f++)
                {
                    bones.Add((JointIndicies.LHand, LFingers + f));
                    bones.Add((JointIndicies.RHand, RFingers + f));
                }

                return new PoseModel(PoseModelIds.MocapCharacter, JointCount, ToBones(bones.ToArray()));
            }
        }

        private sealed class JointIndexMapper : IJointIndexMapper
        {
            private readonly IReadOnlyDictionary<int, int> map;

            public JointIndexMapper(PoseModelId srcPoseModelId, PoseModelId dstPoseModelId, IReadOnlyDictionary<int, int> map)
            {
                SrcPoseModelId = srcPoseModelId;
                DstPoseModelId = dstPoseModelId;
                this.map = map;
            }

            public PoseModelId SrcPoseModelId { get; }

            public PoseModelId DstPoseModelId { get; }

            public int? MapJointIndex(int srcJointIndex)
            {
                return map.TryGetValue(srcJointIndex, out var dst) ? dst : (int?)null;
            }
        }
    }
}
