/*
 * Re-tracks motion capture for each character in a tracking session. Joint smoothing first fixes a
 * frame range; each frame's pose is then solved in parallel, and keyframes are baked over the
 * whole clip. RunOnDispatcher shows a status window and waits while CountFrames runs on the UI
 * dispatcher. CountFrames processes every character whose clip spans more than three frames, but
 * it reports only the first character's frame count. ApplyJitterRemoval edits one selected pose in
 * place: it copies rotations and twists, solves retarget constraints and restores untouched limb
 * orientations. It then stores the pose as KeyPose3 and its clone as KeyPose1.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows.Threading;

using App.Views;
using evveTix.CharacterAnimation;
using evveTix.MotionCapture;
using SharpDX;

using Character3D = evveTix.CharacterAnimation.Character3D;

public sealed class MotionCaptureProcessor
{
    public static void RunOnDispatcher(ITrackingSession controllers, Dispatcher ui, out int processedFramesCount)
    {
        // A local is needed because anonymous methods cannot capture out parameters. The count is
        // copied into the out parameter after the window call.
        int totalFramesCountToReTrack = 0;
        processedFramesCount = 0;
        StatusWindow.ShowAndInvoke(delegate ()
        {
            // Wait blocks this callback until the counting delegate on the dispatcher has
            // finished.
            ui.InvokeAsync(delegate ()
            {
                int framesCount;
                MotionCaptureProcessor.CountFrames(controllers, out framesCount);
                totalFramesCountToReTrack += framesCount;
            }).Wait();
        }, ResourceStrings4.GetString(-194629323), false, true);
        processedFramesCount = totalFramesCountToReTrack;
    }

    public static void CountFrames(ITrackingSession controllers, out int totalFramesCountToReTrack)
    {
        int local = 0;
        for (int characterIndex = 0; characterIndex < controllers.CharacterCount; characterIndex += 1)
        {
            IMotionSource mocap = controllers.ICharacterMocaps[characterIndex];
            // The span is inclusive: BeginFrame 10 and EndFrame 13 give 4 frames and are
            // processed, while 10 to 12 gives 3 and is skipped.
            if (Math.Abs(mocap.EndFrame - mocap.BeginFrame) + 1 > 3)
            {
                MotionCaptureProcessor.ProcessMotionChunks(characterIndex, controllers, out int totalFramesToTrackCount);
                // Every long enough character is processed, but only character 0's tracked count
                // is kept as the result.
                if (characterIndex == 0)
                {
                    local = totalFramesToTrackCount;
                }
            }
            else if (characterIndex == 0)
            {
                // A short first character contributes its inclusive span, although none of its
                // frames are tracked.
                local = Math.Abs(mocap.EndFrame - mocap.BeginFrame) + 1;
            }
        }
        totalFramesCountToReTrack = local;
    }

    public static void ProcessMotionChunks(int characterIndex, ITrackingSession controllers, out int totalFramesCountToReTrack)
    {
        int frameToStartTrackingFrom;
        int frameToEndTrackingAt;

        // Smoothing returns the first and last frames to track, and these bound the page loop
        // instead of BeginFrame and EndFrame.
        JitterRemover.SmoothJointsInRange(controllers.ICharacterMocaps[characterIndex], controllers.JointLimitsTypeAsEnum, true, out frameToStartTrackingFrom, out frameToEndTrackingAt);
        ParallelOptions parallelOptions = new ParallelOptions();
        parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;
        ConcurrentQueue<CharacterPoseBuilder> cs = new ConcurrentQueue<CharacterPoseBuilder>();
        // The pool holds twice as many pose builders as workers; with 8 processors that is 16, so
        // a worker seldom waits for one.
        for (int i = 0; i < parallelOptions.MaxDegreeOfParallelism * 2; i += 1)
        {
            cs.Enqueue(CharacterPoseBuilder.CreateSimple());
        }
        IMotionSource commonMocap = controllers.ICharacterMocaps[characterIndex];
        Character3D character3D = commonMocap.GetCharacter();
        JitterRemovalOptions jitterRemovalOptions = commonMocap.GetJitterOptions();
        cs.TryDequeue(out CharacterPoseBuilder character);
        // Frames are handled in pages of 1000. For a range of 0 to 2499, Parallel.For runs over
        // [0,1000), [1000,2000) and [2000,2500).
        for (int pageBase = frameToStartTrackingFrom; pageBase <= frameToEndTrackingAt; pageBase += 1000)
        {
            // Parallel.For's upper bound is exclusive, so the cap is the last frame plus one to
            // include it.
            int lastFrameInStride = Math.Min(pageBase + 1000, frameToEndTrackingAt + 1);
            System.Threading.Tasks.Parallel.For(pageBase, lastFrameInStride, parallelOptions, delegate (int frameIndex)
            {
                // The worker polls every 10 ms until a builder is free. Each builder is enqueued
                // again after use, so two frames never share one at the same time.
                while (true)
                {
                    if (!cs.TryDequeue(out CharacterPoseBuilder characterCs))
                    {
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }
                    // Each iteration edits only the PoseStore of its own frame index.
                    MotionCaptureProcessor.ApplyJitterRemoval(characterCs, characterIndex, character3D, commonMocap.GetFrames()[frameIndex], jitterRemovalOptions, controllers.TrackingOptions);
                    cs.Enqueue(characterCs);
                    break;
                }
            });
        }
        // For a tracked range of 0 to 2499, this gives 2500.
        totalFramesCountToReTrack = frameToEndTrackingAt - frameToStartTrackingFrom + 1;
        KeyframeBaker filter = new KeyframeBaker(controllers);
        // Baking covers the full BeginFrame to EndFrame span, not just the tracked range. It uses
        // at least one filter pass, even when TrajectoryFilterPasses is zero or negative.
        filter.InvokeWithDispatcher(commonMocap.BeginFrame, commonMocap.EndFrame, Math.Max(controllers.TrajectoryFilterPasses, 1), null);
    }

    public static void ApplyJitterRemoval(CharacterPoseBuilder character, int characterIndex, Character3D character3D, PoseStore dnnMData, JitterRemovalOptions jitterRemoval, TrackingOptions controllers)
    {
        SkeletonRetargeter.RetargetInput tracker;
        Pose3D pose3DPreviousFrame;

        // The selected pose is edited in place by every step below and becomes the stored result.
        pose3DPreviousFrame = JitterRemover.SelectPose(jitterRemoval.UseDnnPose, dnnMData);
        // The blender captures limb root orientations before any edits, so that the blend step can
        // restore them afterwards.
        PoseBlender suggestedUpdate = new PoseBlender(character3D, jitterRemoval, pose3DPreviousFrame);
        FinalZeroFrameTrackingCorrections(character3D, dnnMData, controllers.UseDepth, pose3DPreviousFrame);
        tracker = MocapTrack(character3D, dnnMData.JointPositions, dnnMData.JointWeights, pose3DPreviousFrame, jitterRemoval, controllers.UseDepth);
        character.ApplyConstraints(characterIndex, character3D, tracker, controllers.UseDepth, pose3DPreviousFrame);
        // The final argument is UseDepth, so thigh and shin twists are applied again after the
        // constraints only when depth is used.
        ApplyTracking(character3D, dnnMData, controllers.UseDepth, pose3DPreviousFrame, controllers.UseDepth);
        // Restores the captured absolute orientations of the unsolved limbs against the torso as
        // it now stands.
        suggestedUpdate.ApplyBlend(pose3DPreviousFrame);
        PoseSolverBase.ApplyLeftToeLimitIfEnabled(character3D, controllers, JointLimits.JointLimitsType.SWING_TWIST, pose3DPreviousFrame);
        PoseSolverBase.ApplyRightToeLimitIfEnabled(character3D, controllers, JointLimits.JointLimitsType.SWING_TWIST, pose3DPreviousFrame);
        // KeyPose3 keeps the edited instance itself, and KeyPose1 receives what Clone returns.
        dnnMData.KeyPose3 = pose3DPreviousFrame;
        dnnMData.KeyPose1 = pose3DPreviousFrame.Clone();
    }

    private static void FinalZeroFrameTrackingCorrections(Character3D character, PoseStore dnnMData, bool scaleUp, Pose3D pose3DAtZeroFrame)
    {
        for (int boneIndex = 0; boneIndex < character.Bones.Count; boneIndex++)
        {
            // Bones without a rotation keep their current value, and so does the bone whose index
            // equals Root.GetDepth().
            if (dnnMData.JointRotations[boneIndex] != null && boneIndex != character.Root.GetDepth())
            {
                pose3DAtZeroFrame.Rotations[boneIndex] = dnnMData.JointRotations[boneIndex].Value;
                pose3DAtZeroFrame.Rotations[boneIndex].Normalize();
            }
        }
        // The final-tracking flag is true here, so twists are applied to every bone with a weight,
        // thighs and shins included.
        ApplyTracking(character, dnnMData, scaleUp, pose3DAtZeroFrame, true);
    }

    private static void ApplyTracking(Character3D character, PoseStore dnnMData, bool scaleUp, Pose3D pose3DCurrentFrame1, bool isFinalTracking)
    {
        for (int boneIndex = 0; boneIndex < character.Bones.Count; boneIndex++)
        {
            if (dnnMData.JointWeights[boneIndex] != null)
            {
                // When this is not the final pass, twists on the left and right thighs and shins
                // are skipped.
                if (isFinalTracking || (boneIndex != character.LThigh.GetDepth() && boneIndex != character.RThigh.GetDepth() && boneIndex != character.LShin.GetDepth() && boneIndex != character.RShin.GetDepth()))
                {
                    ApplyTwist(character, boneIndex, dnnMData.JointWeights[boneIndex].Value, scaleUp, pose3DCurrentFrame1);
                }
            }
        }
    }

    private static void ApplyTwist(Character3D character, int boneIndex, float twist, bool scaleUp, Pose3D posePreviousFrame)
    {
        Bone3D bone = character.Bones[boneIndex];
        Quaternion boneRotation = posePreviousFrame.Rotations[boneIndex];
        App.Views.JointLimits joint = bone.Joint;
        // The current rotation is split into swing and twist. Only the twist is replaced, and the
        // orientation is rebuilt through the joint's limits.
        SwingTwist swingTwist = joint.GetSwingAndTwist(boneRotation, JointLimits.JointLimitsType.SWING_TWIST);
        swingTwist.Twist = twist;
        posePreviousFrame.Rotations[boneIndex] = joint.GetExportedLimitedSwingTwistOrientation(swingTwist);
        // This is the old rotation times the inverse of the new one: the change just taken off
        // this bone.
        Quaternion twistRotation = boneRotation * Quaternion.Invert(posePreviousFrame.Rotations[boneIndex]);
        // Each bone reached here must have at least one child, because the first child is read
        // whether or not scaleUp is set.
        int footIndex = character.Bones[boneIndex].Children[0].GetDepth();
        if (scaleUp)
        {
            // When scaleUp is set and the first child is a foot, the removed change is
            // premultiplied onto that foot's rotation.
            if (footIndex == character.LFoot.GetDepth() || footIndex == character.RFoot.GetDepth())
            {
                posePreviousFrame.Rotations[footIndex] = twistRotation * posePreviousFrame.Rotations[footIndex];
            }
        }
    }

    private static SkeletonRetargeter.RetargetInput MocapTrack(Character3D character, Vector3[] worldSpace, float?[] limits, Pose3D posePreviousFrame, JitterRemovalOptions jitterRemovalOptions, bool scaleUp)
    {
        SkeletonRetargeter.RetargetInput tracker = new SkeletonRetargeter.RetargetInput();

        // Body landmarks are filled when torso or head smoothing is on. Otherwise Body keeps its
        // default value.
        if (jitterRemovalOptions.Torso > 0 || jitterRemovalOptions.Head > 0)
        {
            SkeletonRetargeter.RetargetInput.BoneVectors landmarks = new SkeletonRetargeter.RetargetInput.BoneVectors();
            landmarks.Hips = VectorConversions.ToNumericsVector3(worldSpace[character.Root.GetDepth()]);
            landmarks.Spine = VectorConversions.ToNumericsVector3(worldSpace[character.LowerSpine.GetDepth()]);
            landmarks.Abdomen = VectorConversions.ToNumericsVector3(worldSpace[character.MiddleSpine.GetDepth()]);
            landmarks.Chest = VectorConversions.ToNumericsVector3(worldSpace[character.Chest.GetDepth()]);
            landmarks.Neck = VectorConversions.ToNumericsVector3(worldSpace[character.Neck.GetDepth()]);
            // Head and ThighRight are taken from the left and right thigh positions.
            landmarks.Head = VectorConversions.ToNumericsVector3(worldSpace[character.LThigh.GetDepth()]);
            landmarks.ThighRight = VectorConversions.ToNumericsVector3(worldSpace[character.RThigh.GetDepth()]);
            landmarks.ClavicleLeft = VectorConversions.ToNumericsVector3(worldSpace[character.LClavicle.GetDepth()]);
            landmarks.ClavicleRight = VectorConversions.ToNumericsVector3(worldSpace[character.RClavicle.GetDepth()]);
            landmarks.ShoulderLeft = VectorConversions.ToNumericsVector3(worldSpace[character.LShoulder.GetDepth()]);
            landmarks.ShoulderRight = VectorConversions.ToNumericsVector3(worldSpace[character.RShoulder.GetDepth()]);
            tracker.Body = landmarks;
        }
        if (jitterRemovalOptions.Head > 0)
        {
            // The head target uses the Head bone's position and the position of its first child.
            SkeletonRetargeter.RetargetInput.HeadTarget neckHead = new SkeletonRetargeter.RetargetInput.HeadTarget
            {
                FacePosition = VectorConversions.ToNumericsVector3(worldSpace[character.Head.GetDepth()]),
                TopPosition = VectorConversions.ToNumericsVector3(worldSpace[character.Head.Children[0].GetDepth()])
            };
            tracker.Head = neckHead;
        }
        if (jitterRemovalOptions.LeftArm > 0)
        {
            // The pitch and yaw values are the nullable joint weights at the shoulder and forearm,
            // passed through as they are, null included.
            SkeletonRetargeter.RetargetInput.ShoulderTarget leftArm = new SkeletonRetargeter.RetargetInput.ShoulderTarget
            {
                PitchLimit = limits[character.LShoulder.GetDepth()],
                YawLimit = limits[character.LForearm.GetDepth()],
                UpperPosition = VectorConversions.ToNumericsVector3(worldSpace[character.LForearm.GetDepth()]),
                LowerPosition = VectorConversions.ToNumericsVector3(worldSpace[character.LHand.GetDepth()])
            };
            tracker.LeftShoulder = leftArm;
        }
        if (jitterRemovalOptions.RightArm > 0)
        {
            SkeletonRetargeter.RetargetInput.ShoulderTarget rightArm = new SkeletonRetargeter.RetargetInput.ShoulderTarget
            {
                PitchLimit = limits[character.RShoulder.GetDepth()],
                YawLimit = limits[character.RForearm.GetDepth()],
                UpperPosition = VectorConversions.ToNumericsVector3(worldSpace[character.RForearm.GetDepth()]),
                LowerPosition = VectorConversions.ToNumericsVector3(worldSpace[character.RHand.GetDepth()])
            };
            tracker.RightShoulder = rightArm;
        }
        if (jitterRemovalOptions.LeftLeg > 0)
        {
            // Each leg uses an ArmTarget: the weights come from the thigh and shin, and the
            // positions from the shin, foot and toe.
            SkeletonRetargeter.RetargetInput.ArmTarget leftLeg = new SkeletonRetargeter.RetargetInput.ArmTarget
            {
                Pitch = limits[character.LThigh.GetDepth()],
                Yaw = limits[character.LShin.GetDepth()],
                Upper = VectorConversions.ToNumericsVector3(worldSpace[character.LShin.GetDepth()]),
                Lower = VectorConversions.ToNumericsVector3(worldSpace[character.LFoot.GetDepth()]),
                Wrist = VectorConversions.ToNumericsVector3(worldSpace[character.LToe.GetDepth()])
            };
            tracker.LeftArm = leftLeg;
        }
        if (jitterRemovalOptions.RightLeg > 0)
        {
            SkeletonRetargeter.RetargetInput.ArmTarget rightLeg = new SkeletonRetargeter.RetargetInput.ArmTarget
            {
                Pitch = limits[character.RThigh.GetDepth()],
                Yaw = limits[character.RShin.GetDepth()],
                Upper = VectorConversions.ToNumericsVector3(worldSpace[character.RShin.GetDepth()]),
                Lower = VectorConversions.ToNumericsVector3(worldSpace[character.RFoot.GetDepth()]),
                Wrist = VectorConversions.ToNumericsVector3(worldSpace[character.RToe.GetDepth()])
            };
            tracker.RightArm = rightLeg;
        }
        // A part whose option is zero or below is left unset in the returned input.
        return tracker;
    }

    /// <summary>
    /// Keeps the absolute orientation of limb roots that are not solved while the torso or head is,
    /// so torso changes do not swing them.
    /// </summary>
    private sealed class PoseBlender
    {
        private readonly List<BoneLink> links;

        public PoseBlender(Character3D character, JitterRemovalOptions jitterRemoval, Pose3D pose)
        {
            this.links = new List<BoneLink>();
            // A limb is kept only when its option is exactly 0. A negative option means the limb
            // is neither solved nor kept.
            if (jitterRemoval.Torso > 0 || jitterRemoval.Head > 0)
            {
                if (jitterRemoval.LeftArm == 0)
                {
                    this.links.Add(new BoneLink(character.LShoulder));
                }
                if (jitterRemoval.RightArm == 0)
                {
                    this.links.Add(new BoneLink(character.RShoulder));
                }
                if (jitterRemoval.LeftLeg == 0)
                {
                    this.links.Add(new BoneLink(character.LThigh));
                }
                if (jitterRemoval.RightLeg == 0)
                {
                    this.links.Add(new BoneLink(character.RThigh));
                }
            }
            // Capture happens in the constructor, so it must be built before the pose is changed.
            this.links.ForEach(delegate (BoneLink link)
            {
                link.CaptureRotation(pose);
            });
        }

        public void ApplyBlend(Pose3D pose)
        {
            this.links.ForEach(delegate (BoneLink link)
            {
                link.WriteRotation(pose);
            });
        }

        internal sealed class BoneLink
        {
            private Bone3D bone;
            private Quaternion absoluteRotation;

            public BoneLink(Bone3D bone)
            {
                this.bone = bone;
            }

            public void CaptureRotation(Pose3D pose)
            {
                this.absoluteRotation = this.bone.GetAbsoluteRotation(pose);
            }

            public void WriteRotation(Pose3D pose)
            {
                // The saved absolute rotation is turned back into a local one against the pose as
                // it is now, after the parents have moved.
                pose.Rotations[this.bone.GetDepth()] = this.bone.ToLocalRotation(this.absoluteRotation, pose);
            }
        }
    }
}
