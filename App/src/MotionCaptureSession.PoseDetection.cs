/*
 * Detects body poses for each camera view of a frame and solves them into one 3D pose. It then
 * writes head, foot and hand rotations back into the frame's key poses. DetectPoses is the hub:
 * depending on the mode it reruns the detector or reuses stored per-view data. It then refines
 * with depth or triangulates across views, stores the result and applies it to character 0. The
 * Apply*Pose methods can call DetectPoses first, then solve selected joints with
 * inverseKinematics, limit them and copy the result into KeyPose1 and KeyPose3. Long runs go
 * through small job objects handed to StatusWindow.ShowAndInvoke, and FindNearestPoseWithSearch
 * checks each new detection against bounding boxes of nearby frames.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using App.Views;
using brideRo;
using cytaRia;
using evveTix.CharacterAnimation;
using zalleLixMath;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

public sealed partial class MotionCaptureSession : VideoPlayerBase, IDisposable, ITrackingSession, IPositionTracker
{
    /// <summary>
    /// Re-solves the neck and head of character 0 for one frame. The nested checks stop quietly
    /// when filtered pose data or KeyPose2 is missing. When only the filtered 3D pose is missing,
    /// the solve is skipped but UpdateCurrentFramePoses still runs.
    /// </summary>
    public void ApplyHeadPose(int frameIndex, bool redetect)
    {
        HeadPoseContext context = new HeadPoseContext();
        if (redetect) this.DetectPoses(frameIndex, PoseRefreshMode.All);
        context.frames = Project.GetFrames()[frameIndex];
        this.GetCharacter3D(0);
        if (context.frames.GetFilteredPoseData() != null)
        {
            if (context.frames?.KeyPose2 != null)
            {
                if (context.frames.GetFilteredPose3D() != null)
                {
                    if (Scene.IsDepthVideo)
                    {
                        // In depth mode this builds one 3D pose per camera view through
                        // context.GetPose3D and keeps only those HasPoseData accepts, so views
                        // without data never reach ApplyHeadDepth.
                        var poses = Enumerable.Range(0, this.GetCameraCount())
                            .Select<int, PoseData3>(context.GetPose3D)
                            .Where(DelegateCache.Instance.HasPoseData).ToArray();

                        this.inverseKinematics.ApplyHeadDepth(context.frames.KeyPose2, context.frames.GetFilteredPose3D(), 0, this.GetCharacter3D(0), context.frames.GetFilteredPoseData(), poses);
                    }
                    else
                        this.inverseKinematics.ApplyHeadRGB(context.frames.KeyPose2, 0, this.GetCharacter3D(0), context.frames.GetFilteredPoseData());

                    // KeyPose1 becomes a full copy of the solved KeyPose2. KeyPose3 takes over
                    // only the neck and head rotations, indexed by joint depth, and keeps its
                    // other joints.
                    context.frames.KeyPose1 = context.frames.KeyPose2.Clone();
                    if (context.frames?.KeyPose3 != null)
                    {
                        context.frames.KeyPose3.Rotations[Character3D.Neck.GetDepth()] = context.frames.KeyPose2.Rotations[Character3D.Neck.GetDepth()];
                        context.frames.KeyPose3.Rotations[Character3D.Head.GetDepth()] = context.frames.KeyPose2.Rotations[Character3D.Head.GetDepth()];
                    }
                }
                this.UpdateCurrentFramePoses();
            }
        }
    }

    private void ShowPoseError(BodyPart part)
    {
        // The message is two resource strings around the body part name, shown with an OK button
        // and the error icon.
        MessageBox.Show(ResourceStrings4.GetString(-194622227) + part.ToString() + ResourceStrings4.GetString(-194621638), ResourceStrings4.GetString(-194621619), MessageBoxButton.OK, MessageBoxImage.Hand);
    }

    /// <summary>
    /// Checks that the frame has a KeyPose2 before any work starts. The solve itself runs in
    /// ApplyHeadContext.RunOnDispatcher while the status window is shown.
    /// </summary>
    public void ApplyHeadAsync(int frameIndex)
    {
        ApplyHeadContext context = new ApplyHeadContext();
        context.viewer = this;
        context.frameIndex = frameIndex;
        // A null frame and a frame without KeyPose2 are both rejected here, and each case shows
        // the same error and returns.
        if (Project.GetFrames()[context.frameIndex]?.KeyPose2 == null)
        {
            this.ShowPoseError(BodyPart.Feet);
            return;
        }
        StatusWindow.ShowAndInvoke(context.RunOnDispatcher, ResourceStrings4.GetString(-194621589), false, true);
    }

    /// <summary>
    /// Same gate as ApplyHeadAsync, but the work runs through ApplyHandsContext and the error names
    /// the hands.
    /// </summary>
    public void ApplyHandsAsync(int frameIndex)
    {
        ApplyHandsContext context = new ApplyHandsContext();
        context.viewer = this;
        context.frameIndex = frameIndex;
        if (Project.GetFrames()[context.frameIndex]?.KeyPose2 == null)
        {
            this.ShowPoseError(BodyPart.Hands);
            return;
        }
        StatusWindow.ShowAndInvoke(context.RunOnDispatcher, ResourceStrings4.GetString(-194621558), false, true);
    }

    /// <summary>
    /// Resets the listed joints of the first character mocap's KeyPose2 to identity, and does
    /// nothing when that frame or its KeyPose2 is null. Repeated indices only write identity again.
    /// </summary>
    private void ResetJointRotations(int frameIndex, int[] jointIndices)
    {
        PoseStore frame = this.CharacterMocaps[0].GetFrames()[frameIndex];
        if (frame?.KeyPose2 != null)
        {
            foreach (int joint in jointIndices)
            {
                frame.KeyPose2.Rotations[joint] = SharpDX.Quaternion.Identity;
            }
        }
    }

    /// <summary>
    /// Steps run in a fixed order: optional redetection, reset to identity, IK solve, toe limits,
    /// copy into KeyPose1 and KeyPose3. With both flags false it still copies KeyPose2 into
    /// KeyPose1 and refreshes the frame.
    /// </summary>
    public void ApplyFeetPose(int frameIndex, bool redetect, bool left, bool right)
    {
        if (redetect) this.DetectPoses(frameIndex, PoseRefreshMode.All);
        PoseStore frame = Project.GetFrames()[frameIndex];
        Character3D character = this.GetCharacter3D(0);
        // The filtered 2D data and KeyPose2 must both exist, otherwise nothing is changed and the
        // frame is not refreshed.
        if (frame?.GetFilteredPoseData() != null && frame?.KeyPose2 != null)
        {
            // Foot and toe start from identity, so ApplyLeftFoot and ApplyRightFoot get a neutral
            // rotation in KeyPose2 instead of the previous result.
            if (left)
            {
                frame.KeyPose2.Rotations[Character3D.LFoot.GetDepth()] = SharpDX.Quaternion.Identity;
                frame.KeyPose2.Rotations[Character3D.LToe.GetDepth()] = SharpDX.Quaternion.Identity;
            }
            if (right)
            {
                frame.KeyPose2.Rotations[Character3D.RFoot.GetDepth()] = SharpDX.Quaternion.Identity;
                frame.KeyPose2.Rotations[Character3D.RToe.GetDepth()] = SharpDX.Quaternion.Identity;
            }
            if (left)
                this.inverseKinematics.ApplyLeftFoot(frame.KeyPose2, 0, this.GetCharacter3D(0), frame.GetFilteredPoseData());
            if (right)
                this.inverseKinematics.ApplyRightFoot(frame.KeyPose2, 0, this.GetCharacter3D(0), frame.GetFilteredPoseData());
            // Toe limits use swing-twist limits and run only after both feet are solved, so they
            // clamp the solver's output.
            if (left)
                PoseSolverBase.LimitLeftToe(character, JointLimits.JointLimitsType.SWING_TWIST, frame.KeyPose2);
            if (right)
                PoseSolverBase.LimitRightToe(character, JointLimits.JointLimitsType.SWING_TWIST, frame.KeyPose2);

            frame.KeyPose1 = frame.KeyPose2.Clone();
            // Only the feet that were solved are copied into KeyPose3, and the other side keeps
            // its rotations.
            if (frame?.KeyPose3 != null)
            {
                if (left)
                {
                    frame.KeyPose3.Rotations[Character3D.LFoot.GetDepth()] = frame.KeyPose2.Rotations[Character3D.LFoot.GetDepth()];
                    frame.KeyPose3.Rotations[Character3D.LToe.GetDepth()] = frame.KeyPose2.Rotations[Character3D.LToe.GetDepth()];
                }
                if (right)
                {
                    frame.KeyPose3.Rotations[Character3D.RFoot.GetDepth()] = frame.KeyPose2.Rotations[Character3D.RFoot.GetDepth()];
                    frame.KeyPose3.Rotations[Character3D.RToe.GetDepth()] = frame.KeyPose2.Rotations[Character3D.RToe.GetDepth()];
                }
            }

            this.UpdateCurrentFramePoses();
        }
    }

    /// <summary>
    /// Follows the same order as ApplyFeetPose, but for the hand joints. ApplyHandOrientation takes
    /// a flag: true for the left hand, false for the right.
    /// </summary>
    public void ApplyHandsPose(int frameIndex, bool redetect, bool left, bool right)
    {
        if (redetect) this.DetectPoses(frameIndex, PoseRefreshMode.All);
        PoseStore frame = Project.GetFrames()[frameIndex];
        Character3D character = this.GetCharacter3D(0);
        if (frame?.GetFilteredPoseData() != null && frame?.KeyPose2 != null)
        {
            if (left)
            {
                frame.KeyPose2.Rotations[Character3D.LHand.GetDepth()] = SharpDX.Quaternion.Identity;
            }
            if (right)
            {
                frame.KeyPose2.Rotations[Character3D.RHand.GetDepth()] = SharpDX.Quaternion.Identity;
            }
            if (left)
                this.inverseKinematics.ApplyHandOrientation(frame.KeyPose2, frame.GetFilteredPoseData(), character.LHand, true);
            if (right)
                this.inverseKinematics.ApplyHandOrientation(frame.KeyPose2, frame.GetFilteredPoseData(), character.RHand, false);
            // Hand limits also take TrackingOptions, unlike the toe limits, and run after both
            // hands are solved.
            if (left)
                PoseSolverBase.LimitLeftHand(character, this.TrackingOptions, JointLimits.JointLimitsType.SWING_TWIST, frame.KeyPose2);
            if (right)
                PoseSolverBase.LimitRightHand(character, this.TrackingOptions, JointLimits.JointLimitsType.SWING_TWIST, frame.KeyPose2);

            // KeyPose1 gets the whole solved pose, while KeyPose3 gets only the hand rotations
            // that were recomputed.
            frame.KeyPose1 = frame.KeyPose2.Clone();
            if (frame?.KeyPose3 != null)
            {
                if (left)
                {
                    frame.KeyPose3.Rotations[Character3D.LHand.GetDepth()] = frame.KeyPose2.Rotations[Character3D.LHand.GetDepth()];
                }
                if (right)
                {
                    frame.KeyPose3.Rotations[Character3D.RHand.GetDepth()] = frame.KeyPose2.Rotations[Character3D.RHand.GetDepth()];
                }
            }

            this.UpdateCurrentFramePoses();
        }
    }

    public void ReprocessAll()
    {
        // Runs ApplyFramesOnUiThread while the status window is shown.
        StatusWindow.ShowAndInvoke(this.ApplyFramesOnUiThread, ResourceStrings4.GetString(-194621526), false, true);
    }

    public void ReprocessRegionOfInterest()
    {
        // Both region ends are passed as they are, and ReprocessRange treats them as inclusive.
        this.ReprocessRange(Project.RegionOfInterest.BeginFrame, Project.RegionOfInterest.EndFrame);
    }

    public void ReprocessRange(int startFrame, int endFrame)
    {
        // The job keeps the owner and range so RunOnDispatcher can later loop over the frames on
        // the dispatcher.
        ProcessingJob job = new ProcessingJob();
        job.Owner = this;
        job.StartFrame = startFrame;
        job.EndFrame = endFrame;
        // Without the tracker instance in poseTracker, reprocessing does nothing at all.
        if (this.poseTracker != null)
        {
            StatusWindow.ShowAndInvoke(job.RunOnDispatcher, ResourceStrings4.GetString(-194621504), false, true);
        }
    }

    /// <summary>
    /// What DetectPoses refreshes: Default keeps the stored raw poses, All detects again where a
    /// raw pose is missing, RawCropped always detects again, AllPose2AndPose3 rebuilds the 2D and
    /// 3D poses.
    /// </summary>
    public enum PoseRefreshMode
    {
        Default,
        All,
        RawCropped,
        AllPose2AndPose3,
    }

    /// <summary>
    /// The mode picks two things. redetect says whether to run the detector again, and kind says
    /// where results are stored. For example, All on a frame without a raw pose gives redetect true
    /// and kind Raw. AllPose2AndPose3 gives redetect false and kind Pose2And3, so the stored
    /// per-view poses are re-solved. Default skips the whole rebuild and only re-applies the stored
    /// pose to the character.
    /// </summary>
    public void DetectPoses(int frameIndex, PoseRefreshMode mode)
    {
        var redetect = mode == PoseRefreshMode.RawCropped || (mode == PoseRefreshMode.All && this.HasMissingRawPose(frameIndex));
        var kind = mode == PoseRefreshMode.AllPose2AndPose3 ? PoseStore.DnnPoseKind.Pose2And3 : PoseStore.DnnPoseKind.Raw;
        if (redetect || mode == PoseRefreshMode.AllPose2AndPose3)
        {
            // There is one slot per camera view. Views that stay invalid leave their slots null or
            // empty, and the solvers get the full arrays.
            var screenPoses = new PoseData2[this.GetCameraCount()];
            var boxes = new BoundingBox?[this.GetCameraCount()];
            var worldPoses = new PoseData3[this.GetCameraCount()];
            var viewPoses = new PoseData3[this.GetCameraCount()];
            var filteredScreenPoses = new PoseData2[this.GetCameraCount()];
            var filteredPoses = new PoseData3[this.GetCameraCount()];
            PoseData3 result = null;
            var store = Project.GetFrames()[frameIndex];
            var entry = store.GetOrCreateEntry(kind);
            // An entry that already holds data is reused, and redetection or the rebuild overwrites
            // its per-view data. In either case the solve below still runs.
            for (int view = 0; view < this.GetCameraCount(); view++)
            {
                var bodyPose = entry.GetOrCreateBodyPose(view);
                // Detection runs on the whole image (no region). FindNearestPose may accept the
                // result, retry it in a box around a neighbouring frame's detection, or return
                // null. A view with no usable result is marked invalid, loses its box and is left
                // out of the solve.
                if (redetect && mode != PoseRefreshMode.AllPose2AndPose3)
                {
                    PoseOutput output;
                    this.RunPoseDetection(view, out output, default(BoundingBox?));
                    DnnPoseOutputContainer? container = this.FindNearestPose(view, frameIndex, output);
                    if (container.HasValue && container.Value.BoundingBox.HasValue && container.Value.Pose2 != null && container.Value.Pose3 != null)
                    {
                        bodyPose.IsValid = true;
                        bodyPose.SetBoundingBox(container.Value.BoundingBox);
                        bodyPose.SetScreenPose(container.Value.Pose2);
                        bodyPose.SetWorldPose(container.Value.Pose3);
                    }
                    else
                    {
                        bodyPose.IsValid = false;
                        bodyPose.SetBoundingBox(null);
                        continue;
                    }
                }

                // Views are used only when valid, whether they were just detected or already
                // stored.
                if (bodyPose.IsValid)
                {
                    if (redetect)
                    {
                        // The copy in viewPoses is scaled by 0.001 with Y and Z negated. The world
                        // pose's joint array is also passed to TransformPoints with the same scale
                        // and the view's camera.
                        viewPoses[view] = bodyPose.GetWorldPose().Clone();
                        this.ScalePoints(viewPoses[view].JointPositionsM, new Vector3(0.001f, -0.001f, -0.001f));

                        this.TransformPoints(Project.GetCameras()[view], bodyPose.GetWorldPose().JointPositionsM, new Vector3(0.001f, -0.001f, -0.001f));
                    }
                    else
                    {
                        // For stored data, the view's world pose and, in depth mode, its filtered
                        // pose are moved by TransformPointsByView. The filtered screen pose is
                        // kept for the refinement below.
                        viewPoses[view] = bodyPose.GetWorldPose().Clone();
                        this.TransformPointsByView(view, viewPoses[view].JointPositionsM);
                        if (Scene.IsDepthVideo)
                        {
                            filteredPoses[view] = bodyPose.GetFilteredPose().Clone();
                            this.TransformPointsByView(view, filteredPoses[view].JointPositionsM);
                            filteredScreenPoses[view] = bodyPose.GetScreenPoseFiltered().Clone();
                        }
                    }
                    // These three arrays feed TriangulatePose in the RGB branch. They are filled
                    // for every valid view, whichever branch ran above.
                    worldPoses[view] = bodyPose.GetWorldPose().Clone();
                    screenPoses[view] = bodyPose.GetScreenPose().Clone();
                    boxes[view] = bodyPose.GetBoundingBox();

                    // The result pose is created only once, on the first valid view, so a null
                    // result later means no view was valid.
                    if (result == null) result = new PoseData3(PoseModels.BodyNvar34);
                }
            }

            if (result != null)
            {
                if (Scene.IsDepthVideo)
                {
                    if (redetect)
                    {
                        PoseData3[] rawPoses, predictedPoses, smoothedPoses;
                        PoseData2[] refinedScreenPoses;
                        // The depth refinement gives back the combined pose and per-view raw,
                        // predicted, smoothed and refined screen poses. A view without a predicted
                        // pose is invalidated and loses its world pose and box.
                        result = this.RefineSequence(screenPoses, viewPoses, out rawPoses, out predictedPoses, out smoothedPoses, out refinedScreenPoses, result);
                        for (int view = 0; view < this.GetCameraCount(); view++)
                        {
                            var refined = entry.GetOrCreateBodyPose(view);
                            refined.SetRawPose(rawPoses[view]);
                            refined.SetFilteredPose(smoothedPoses[view]);
                            refined.SetPredictedPose(predictedPoses[view]);
                            refined.SetScreenPoseFiltered(refinedScreenPoses[view]);

                            if (refined.GetPredictedPose() == null)
                            {
                                refined.SetWorldPose(null);
                                refined.SetBoundingBox(null);
                                refined.IsValid = false;
                            }
                        }
                    }
                    else
                    {
                        PoseData3[] rawPoses, predictedPoses;
                        // Without redetection, the depth refinement starts from the filtered
                        // screen and 3D poses and updates only the raw and predicted pose of each
                        // view.
                        result = this.RefineSequence(filteredScreenPoses, filteredPoses, viewPoses, out rawPoses, out predictedPoses, result);
                        for (var view = 0; view < this.GetCameraCount(); view++)
                        {
                            var refined = entry.GetOrCreateBodyPose(view);
                            refined.SetRawPose(rawPoses[view]);
                            refined.SetPredictedPose(predictedPoses[view]);
                        }
                    }
                }
                else
                {
                    // Without depth, the combined pose comes from triangulating the per-view
                    // screen poses with the board calibrator.
                    TriangulatePose(this.boardCalibrator, screenPoses, worldPoses, boxes, result, true);
                }

                entry.SetPoseData(result);
            }
            else
            {
                // With no valid view, the entry's combined pose is cleared instead of keeping the
                // old one.
                entry.SetPoseData(null);
            }

            store.ReplaceEntry(kind, entry);
            // Outside AllPose2AndPose3 mode, the stored entry is also copied into a new Filtered
            // entry, so both kinds hold the same data after redetection.
            if (mode != PoseRefreshMode.AllPose2AndPose3)
            {
                var filteredEntry = new PoseStore.PoseEntry(PoseStore.DnnPoseKind.Filtered);
                entry.CopyInto(filteredEntry);
                store.ReplaceEntry(PoseStore.DnnPoseKind.Filtered, filteredEntry);
            }
        }

        // This runs for every mode. When there is no pose data, pose stays null and that null is
        // stored, which clears the Filtered 3D pose.
        Pose3D pose = null;
        if (Project.GetFrames()[frameIndex].GetPoseData(kind) != null)
        {
            pose = this.ApplyDnnPose(kind, 0, this.GetCharacter3D(0), Project.GetFrames()[frameIndex], null);
        }
        Project.GetFrames()[frameIndex].SetPose3D(PoseStore.DnnPoseKind.Filtered, pose);

        // The Raw 3D pose gets the same result, except in AllPose2AndPose3 mode, which writes only
        // the Filtered slot.
        if (mode != PoseRefreshMode.AllPose2AndPose3)
        {
            Project.GetFrames()[frameIndex].SetPose3D(PoseStore.DnnPoseKind.Raw, pose);
        }
    }

    /// <summary>
    /// Uses the secondary foreground texture for depth video and the primary one otherwise. Any
    /// failure, including the two thrown here, is shown in a message box and gives a null output,
    /// which callers must handle.
    /// </summary>
    public void RunPoseDetection(int view, out PoseOutput output, BoundingBox? region)
    {
        SharpDX.Toolkit.Graphics.Texture2DBase texture = Scene.IsDepthVideo ? this.scene.SecondaryForeground[view] : this.scene.PrimaryForeground[view];
        try
        {
            if (!this.poseTracker.TryEnqueue(texture, view, this.ToRegionRect(region)))
                throw new ApplicationException(ResourceStrings4.GetString(-194621469));
            PoseOutput result;
            // Waits for the tracker's result with a limit of 10000 passed to TryPopResult, and a
            // timeout is reported like a failed enqueue.
            if (!this.poseTracker.TryPopResult(out result, 10000))
                throw new ApplicationException(ResourceStrings4.GetString(-194621951));
            // The registry flag is written only after a result was received.
            if (AutoRecoverWithAI)
            {
                StoreRegistryFlag(true);
            }

            output = result;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ResourceStrings4.GetString(-194621905) + Environment.NewLine + ex.Message, ResourceStrings4.GetString(-194621619), MessageBoxButton.OK, MessageBoxImage.Hand);
            output = null;
        }
    }

    private SharpDX.RectangleF? ToRegionRect(BoundingBox? region)
    {
        // A missing region maps to a null rectangle, and a present one is copied field by field.
        return region.HasValue
        ? new SharpDX.RectangleF(region.Value.X, region.Value.Y, region.Value.Width, region.Value.Height)
        : null;
    }

    private DnnPoseOutputContainer? FindNearestPose(int view, int frameIndex, PoseOutput output)
    {
        // Searches in both directions from the frame, taking neighbour boxes from GetBoundingBox.
        return this.FindNearestPoseWithSearch(view, frameIndex, output, true, this.GetBoundingBox);
    }

    /// <summary>
    /// Judges a detection by the boxes of nearby frames inside the region of interest. At 30 fps,
    /// checkFrames is 15 and searchFrames is 45. The loop widens the distance step by step. With
    /// searchForward false only earlier frames are looked at.
    /// </summary>
    public DnnPoseOutputContainer? FindNearestPoseWithSearch(int view, int frameIndex, PoseOutput output, bool searchForward, Func<int, int, BoundingBox?> getBox)
    {
        var isValid = this.IsValidOutput(output);

        BoundingBox? nearestBox = null;
        var nearestSeconds = 0f;

        var start = Project.RegionOfInterest.BeginFrame;
        var end = Project.RegionOfInterest.EndFrame;

        var fail = 0;

        var box = output?.BoundingBox;

        var checkFrames = (int)Math.Round(Project.FrameRate * 0.5);
        var searchFrames = (int)Math.Round(Project.FrameRate * 1.5);

        var total = 0;

        var directions = searchForward ? new[] { -1, 1 } : new[] { -1 };

        for (var distance = 1; distance <= Math.Max(end - frameIndex, frameIndex - start); distance++)
        {
            foreach (var direction in directions)
            {
                var frame = frameIndex + distance * direction;
                if (frame < start || frame > end) continue;

                var otherBox = getBox(view, frame);

                // Neighbours within checkFrames are used as votes only when the output itself is
                // valid, and a vote fails when the box moved too far for the time between the two
                // frames.
                if (isValid && otherBox.HasValue && distance <= checkFrames)
                {
                    total++;
                    if (box.HasValue && !this.IsBoxMovementSmall(box.Value, otherBox.Value, (float)(distance / Project.FrameRate))) fail++;
                }
                else if (nearestBox.HasValue || distance > searchFrames) break;

                // The first neighbour found with a box is kept as the nearest reference, together
                // with its distance in seconds.
                if (!nearestBox.HasValue && otherBox.HasValue)
                {
                    nearestBox = otherBox.Value;
                    nearestSeconds = (float)(distance / Project.FrameRate);
                }
            }
        }

        // The output is accepted when fewer than half of the votes fail: with 5 votes, ceil(2.5)
        // is 3, so up to 2 failures pass. It is also accepted when it is valid and either no
        // neighbour has a box or it lies close to the nearest one. total is counted only for valid
        // output.
        if ((total > 0 && fail < (int)Math.Ceiling(total / 2f)) || (isValid && (!nearestBox.HasValue || (box.HasValue && this.IsBoxMovementSmall(box.Value, nearestBox.Value, nearestSeconds)))))
        {
            return DnnPoseOutputContainer.FromPoseOutput(output);
        }
        // Without any neighbour box there is nothing to retry in, so a rejected output gives null.
        if (!nearestBox.HasValue) return null;
        // Detection is retried inside the neighbour's box grown by 1.5. An accepted retry gets a
        // new box from its joint extents grown by 1.1.
        var searchBox = this.ExpandBox(nearestBox.Value, 1.5f);
        PoseOutput retry;
        this.RunPoseDetection(view, out retry, searchBox);
        if (retry != null && retry.BoundingBox.HasValue && retry.Pose2 != null && retry.Pose3 != null &&
            this.IsValidOutput(retry))
        {
            return new DnnPoseOutputContainer
            {
                BoundingBox = this.ExpandBox(this.GetJointBoundingBox(retry.Pose2), 1.1f),
                Pose2 = retry.Pose2,
                Pose3 = retry.Pose3,
            };
        }
        return null;
    }

    public bool IsValidOutput(PoseOutput output)
    {
        return output != null && this.IsValidPose3D(output.Pose3);
    }

    public bool IsValidPose3D(PoseData3 pose)
    {
        var reader = new JointConfidenceReader3();
        reader.Pose = pose;
        // A pose counts as valid when the median-based average confidence over the joints listed
        // in auxiliaryJointIndices is at least 0.4. A null pose is always invalid.
        return reader.Pose != null && SignalFilters.MedianAverage(auxiliaryJointIndices.Select<int, float>(reader.GetConfidence).ToArray()) >= 0.4f;
    }

    /// <summary>
    /// Same rule as IsValidPose3D, using 2D joint confidences over auxiliaryJointIndices and the
    /// 0.4 threshold.
    /// </summary>
    public bool IsValidPose2D(PoseData2 pose)
    {
        var reader = new JointConfidenceReader();
        reader.pose = pose;
        return reader.pose != null && SignalFilters.MedianAverage(auxiliaryJointIndices.Select<int, float>(reader.GetJointConfidence).ToArray()) >= 0.4f;
    }

    /// <summary>
    /// Compares the squared shift of the box centre with 0.2 times the current box area, and the
    /// limit grows with elapsed time. Example: a 100 by 200 box after 0.5 s gives 20000 * 0.2 * 2 =
    /// 8000, so a shift under about 89.4 px counts as small.
    /// </summary>
    private bool IsBoxMovementSmall(BoundingBox previous, BoundingBox current, float seconds)
    {
        return (this.GetBoxCenter(ref current) - this.GetBoxCenter(ref previous)).LengthSquared() < this.GetBoxArea(ref current) * 0.2f * (1d + seconds / 0.5);
    }

    private float GetBoxArea(ref BoundingBox box)
    {
        return box.Height * box.Width;
    }

    private Vector2 GetBoxCenter(ref BoundingBox box)
    {
        return new Vector2(box.X + box.Width * 0.5f, box.Y + box.Height * 0.5f);
    }

    /// <summary>
    /// Scales the box about its centre, then clamps it to the first camera's resolution for every
    /// view. Example: X=10, W=100, scale 1.5 gives centre 60 and width 150, so X = -15 is clamped
    /// to 0 while the width stays 150.
    /// </summary>
    public BoundingBox ExpandBox(BoundingBox box, float scale)
    {
        //scale
        var center = this.GetBoxCenter(ref box);
        var width = box.Width * scale;
        var height = box.Height * scale;

        var result = new BoundingBox
        {
            X = center.X - width * 0.5f,
            Y = center.Y - height * 0.5f,
            Width = width,
            Height = height
        };

        //clamp
        result.X = Math.Max(0f, result.X);
        result.Y = Math.Max(0f, result.Y);
        // Width and height are cut so the box ends at the image edge, but a clamped X or Y does
        // not reduce them.
        result.Width = Math.Min(this.project.GetCameras()[0].ResolutionWidth - result.X, result.Width);
        result.Height = Math.Min(this.project.GetCameras()[0].ResolutionHeight - result.Y, result.Height);
        return result;
    }

    /// <summary>
    /// Returns the tightest box around the 2D joint positions. The maximum starts at 0, so it
    /// assumes non-negative pixel coordinates.
    /// </summary>
    private BoundingBox GetJointBoundingBox(PoseData2 pose)
    {
        var min = new SharpDX.Vector2(float.MaxValue, float.MaxValue);
        var max = new SharpDX.Vector2(0f, 0f);
        for (int i = 0; i < pose.JointPositionsPx.Length; i++)
        {
            Vector2 item = pose.JointPositionsPx[i];

            min.X = Math.Min(item.X, min.X);
            min.Y = Math.Min(item.Y, min.Y);

            max.X = Math.Max(item.X, max.X);
            max.Y = Math.Max(item.Y, max.Y);
        }

        return new BoundingBox
        {
            X = min.X,
            Y = min.Y,
            Width = max.X - min.X,
            Height = max.Y - min.Y,
        };
    }

    /// <summary>
    /// Returns false without doing anything when NvAR cannot be applied or the tracker fails to
    /// start. Head and feet require the region check to pass, otherwise an exception names the body
    /// part and the frame. Tracking is stopped before any work starts.
    /// </summary>
    public bool TryApplyPose(BodyPart part)
    {
        CharacterFrameLoop loop = new CharacterFrameLoop();
        loop.owner = this;
        loop.track = part;
        if (this.CanApplyNvAR == false) return false;

        this.StopTracking();

        if (loop.track == BodyPart.Head || loop.track == BodyPart.Feet)
        {
            int frame;
            if (JitterRemover.CheckRegionOfInterest(this, out frame) == false) throw new ApplicationException(string.Format(ResourceStrings4.GetString(-194621852), loop.track.ToString(), frame));
        }

        if (this.InitializeDnnTracker() == false) return false;

        // When every frame in the region already has a raw pose, the pass runs directly under the
        // status window. It is timed and PassCompleted is raised, then jitter is removed.
        // Otherwise the body part is handed to trackingJob.
        if (this.IsRegionClear())
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Reset before the loop so the frame count in PassCompleted comes only from this pass.
            loop.lastRangeLength = 0;
            StatusWindow.ShowAndInvoke(loop.RunOnUiThread, TrackingJob.GetCaption(loop.track), false, true);
            stopwatch.Stop();
            FramesPerSecondEventArgs args = new FramesPerSecondEventArgs();
            args.SetFrameCount(loop.lastRangeLength);
            args.SetElapsed(stopwatch.Elapsed);
            DelegateHelper.RaiseEvent(this, this.PassCompleted, args);
            TrackingJob.RemoveMocapJitter(this, loop.track, false);
            this.UpdateCurrentFramePoses();
        }
        else
        {
            this.trackingJob.SetBodyPart(loop.track);
            this.BeginJob(this.trackingJob);
        }
        return true;
    }

    /// <summary>
    /// Clamps the range to the project's frames and reports false at the first frame without a raw
    /// pose. A range with start after end counts as clear.
    /// </summary>
    private bool AreFramesClear(int start, int end)
    {
        start = Math.Max(0, start);
        end = Math.Min(end, this.project.MaxFrameIndex);
        for (int frame = start; frame <= end; frame++)
            if (this.HasMissingRawPose(frame)) return false;
        return true;
    }

    private bool IsRegionClear()
    {
        return this.AreFramesClear(Project.RegionOfInterest.BeginFrame, Project.RegionOfInterest.EndFrame);
    }

    private void ApplyCameraOffset(evveTix.Optics.Camera camera, Vector3[] points, float scale)
    {
        // The same factor is used on all three axes, unlike the sign-flipping scale in
        // DetectPoses.
        this.TransformPoints(camera, points, new Vector3(scale, scale, scale));
    }

    private sealed class ProcessingJob
    {
        public MotionCaptureSession Owner;
        public int StartFrame;
        public int EndFrame;
        public System.Action cachedAction;
        /// <summary>
        /// Creates the delegate once, then waits until the dispatcher has run ProcessFrames, so the
        /// calling thread is blocked for the whole range.
        /// </summary>
        internal void RunOnDispatcher()
        {
            if (this.cachedAction == null)
            {
                this.cachedAction = new System.Action(this.ProcessFrames);
            }
            this.Owner.Dispatcher.InvokeAsync(this.cachedAction).Wait();
        }

        internal void ProcessFrames()
        {
            // Both ends are inclusive; poses are detected again where a frame lacks a raw pose.
            for (int i = this.StartFrame; i <= this.EndFrame; i++)
            {
                // Each frame is handled separately, so an invalid view in one frame does not
                // affect the others.
                this.Owner.DetectPoses(i, PoseRefreshMode.All);
            }
        }
    }
}
