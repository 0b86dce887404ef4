/*
 * Smooths motion-capture pose tracks over a frame range, one joint at a time, and writes the
 * results into each frame's Filtered pose entry. ApplyMocap works on the combined per-frame pose
 * data. ApplyMocapWithFilter works on one camera's body pose and then runs BridgeNullDnnPositions
 * over the same range. Both core methods copy a joint's per-frame values into arrays, fill frames
 * without usable data with invalid markers, and smooth each array segment by segment through the
 * SmoothenPositions overloads. They then write back every frame where at least one smoothed value
 * has no NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using brideRo;
using evveTix.CharacterAnimation;

public sealed partial class PoseRetargeter {
    /// <summary>
    /// Source of the per-skeleton mocap tracks, indexed by skeleton index; each track supplies its
    /// default frame range and its per-frame PoseStore list.
    /// </summary>
    ITrackingSession session;
    /// <summary>
    /// Passed unchanged to PoseGapFiller.SmoothPoses as the distance parameter that decides how
    /// each array is split into smoothing segments.
    /// </summary>
    double minkowskiR;

    /// <summary>
    /// Creates the interpolator here because every SmoothenPositions call uses it.
    /// </summary>
    public PoseRetargeter(ITrackingSession mocap, double minkowskiR) {
        this.session = mocap;
        this.minkowskiR = minkowskiR;
        this.interpolator = new SplineInterpolator();
    }

    /// <summary>
    /// Uses the skeleton track's own BeginFrame and EndFrame as the range.
    /// </summary>
    public void ApplyMocap(int skeletonIndex, int numSmooth) {
        this.ApplyMocap(skeletonIndex, this.session.ICharacterMocaps[skeletonIndex].BeginFrame, this.session.ICharacterMocaps[skeletonIndex].EndFrame, numSmooth);
    }

    public void ApplyMocap(int skeletonIndex, int beginFrame, int endFrame, int numSmooth) {
        // Ranges of three frames or fewer are left untouched: for example, begin 10 and end 12
        // gives 2 + 1 = 3, so the method returns without writing anything.
        if (Math.Abs(endFrame - beginFrame) + 1 <= 3)
            return;

        this.ApplyMocap(this.session.ICharacterMocaps[skeletonIndex].ToReadOnlyDnnPoseModelDatas(), beginFrame, endFrame, numSmooth);
    }

    /// <summary>
    /// Indexes dataList by absolute frame number, so beginFrame through endFrame must be valid
    /// indices, and endFrame must not be less than beginFrame or the array sizes become zero or
    /// negative.
    /// </summary>
    void ApplyMocap(IReadOnlyList<PoseStore> dataList, int beginFrame, int endFrame, int numSmooth) {
        int i, k, l;
        PoseStore.PoseEntry pose;

        // copy joint x, y, z into an array
        Vector3[] xyzArray = new Vector3[endFrame - beginFrame + 1];
        Quaternion[] qArray = new Quaternion[endFrame - beginFrame + 1];
        // Marks frames that had a Raw entry and is passed to SmoothPoses alongside the values; it
        // is not cleared between joints, but its value depends only on the frame.
        bool[] isOldXyzArray = new bool[endFrame - beginFrame + 1];

        // Joint indices below BodyNvar34.JointCount read body joint positions; indices at or above
        // it read the Pose3D translation instead, while rotations are read at every index.
        for (i = 0; i < Math.Max(PoseModels.BodyNvar34.JointCount, PoseModels.MocapCharacter.JointCount); i++) {
            Vector3 xyz;
            PoseStore.PoseEntry poseRaw;
            int l2;
            Quaternion q;
            PoseStore.PoseEntry poseSmoothed;

            for (k = 0; k <= endFrame - beginFrame; k++) {
                Vector3? tempXyz = null;
                Quaternion? tempQ = null;

                // Frames with no Raw entry, or whose position or rotation source is null, keep a
                // null temporary, which becomes the invalid marker below.
                if (dataList[k + beginFrame].TryGetEntry(PoseStore.DnnPoseKind.Raw, out poseRaw)) {
                    if (i < PoseModels.BodyNvar34.JointCount) {
                        tempXyz = poseRaw.GetPoseData()?.JointPositionsM[i];
                    } else {
                        Pose3D pose3D = poseRaw.GetPose3D();
                        tempXyz = pose3D is null ? null : new System.Nullable<Vector3>(VectorConversions.ToNumericsVector3(pose3D.Translation));
                    }
                    Pose3D pose3DRotations = poseRaw.GetPose3D();
                    tempQ = pose3DRotations is null ? null : new System.Nullable<Quaternion>(VectorConversions.ToNumericsQuaternion(pose3DRotations.Rotations[i]));
                    isOldXyzArray[k] = true;
                }

                // Invalid markers keep the arrays full length so that array index k always equals
                // frame minus beginFrame.
                xyzArray[k] = tempXyz ?? NumericsExtensions.InvalidVector3;
                qArray[k] = tempQ ?? NumericsExtensions.InvalidQuaternion;
            }

            // The bound includes index JointCount itself, so the translation track read for that
            // index is smoothed too; positions at higher indices are left unsmoothed.
            if (i < PoseModels.BodyNvar34.JointCount + 1) {
                // x, y, z array
                SmoothenPositions(xyzArray, isOldXyzArray, numSmooth);
            }

            SmoothenPositions(qArray, isOldXyzArray, numSmooth);

            for (l = beginFrame; l <= endFrame; l++) {
                l2 = l - beginFrame;

                xyz = xyzArray[l2];
                q = qArray[l2];
                // A frame is written back if either its position or its rotation has no NaN.
                if (!GeometryExtensions.HasNaN(xyz) || !GeometryExtensions.HasNaN(q)) {
                    // Creates and stores a Filtered entry for the frame when none exists, so the
                    // writes below always have a target.
                    if (!dataList[l].TryGetEntry(PoseStore.DnnPoseKind.Filtered, out pose)) {
                        poseSmoothed = dataList[l].GetOrCreateEntry(PoseStore.DnnPoseKind.Filtered);
                        dataList[l].ReplaceEntry(PoseStore.DnnPoseKind.Filtered, poseSmoothed);
                        pose = poseSmoothed;
                    }
                    // Both containers are allocated lazily so that an existing Filtered entry
                    // keeps its other joints' values.
                    if (pose.GetPoseData() is null) { pose.SetPoseData(new PoseData3(PoseModels.BodyNvar34)); }
                    if (pose.GetPose3D() == null) { pose.SetPose3D(new Pose3D(PoseModels.MocapCharacter.JointCount)); }

                    // Index JointCount writes the root translation; higher indices write only
                    // their rotation.
                    if (i < PoseModels.BodyNvar34.JointCount) {
                        pose.GetPoseData().JointPositionsM[i] = xyz;
                    } else if (i == PoseModels.BodyNvar34.JointCount) {
                        pose.GetPose3D().Translation = VectorConversions.ToSharpDXVector3(xyz);
                    }
                    pose.GetPose3D().Rotations[i] = VectorConversions.ToSharpDXQuaternion(q);
                }
            }
        }
    }

    /// <summary>
    /// Uses the skeleton track's own BeginFrame and EndFrame as the range.
    /// </summary>
    public void ApplyMocapWithFilter(int skeletonIndex, int cameraIndex, int numSmooth) {
        this.ApplyMocapWithFilter(skeletonIndex, cameraIndex, this.session.ICharacterMocaps[skeletonIndex].BeginFrame, this.session.ICharacterMocaps[skeletonIndex].EndFrame, numSmooth);
    }

    public void ApplyMocapWithFilter(int skeletonIndex, int cameraIndex, int beginFrame, int endFrame, int numSmooth) {
        // Smoothing runs only for more than three frames, but bridging below runs for every range;
        // numSmooth is also passed to the bridge as its age stamp.
        if (Math.Abs(endFrame - beginFrame + 1) > 3) {
            this.ApplyMocapWithFilter(cameraIndex, this.session.ICharacterMocaps[skeletonIndex].ToReadOnlyDnnPoseModelDatas(), beginFrame, endFrame, numSmooth);
        }
        this.BridgeNullDnnPositions(cameraIndex, this.session.ICharacterMocaps[skeletonIndex].ToReadOnlyDnnPoseModelDatas(), beginFrame, endFrame, numSmooth);
    }

    /// <summary>
    /// Same per-joint flow as ApplyMocap, but it works on one camera's body pose and carries world
    /// positions, screen positions, rotations, a bounding box and, when the session has depth,
    /// filtered world and screen positions.
    /// </summary>
    void ApplyMocapWithFilter(int cameraIndex, IReadOnlyList<PoseStore> dataList, int beginFrame, int endFrame, int numSmooth) {
        int joint, frame;
        PoseStore.BodyPose pose;

        bool[] isOldXyzArray;
        int frame2, frame3;

        Vector3[] xyzDnnArray = new Vector3[endFrame - beginFrame + 1];
        Vector2[] xyDnnArray = new Vector2[endFrame - beginFrame + 1];
        // The depth arrays stay null without depth, and every later depth step checks HasDepth or
        // null first.
        Vector3[] xyzDnnDepthArray = this.session.HasDepth ? new Vector3[endFrame - beginFrame + 1] : null;
        Vector2[] xyDnnDepthArray = this.session.HasDepth ? new Vector2[endFrame - beginFrame + 1] : null;
        Quaternion[] qDnnArray = new Quaternion[endFrame - beginFrame + 1];
        Vector4[] bbDnnArray = new Vector4[endFrame - beginFrame + 1];

        isOldXyzArray = new bool[endFrame - beginFrame + 1];

        for (joint = 0; joint < PoseModels.BodyNvar34.JointCount; joint++) {
            for (frame = beginFrame; frame <= endFrame; frame++) {
                PoseStore.BodyPose poseRaw;

                // Only a present, valid Raw body pose supplies values; any other frame gets
                // invalid markers in all arrays.
                if (dataList[frame].TryGetBodyPose(PoseStore.DnnPoseKind.Raw, cameraIndex, out poseRaw) && poseRaw.IsValid) {
                    xyzDnnArray[frame - beginFrame] = poseRaw.GetWorldPose().JointPositionsM[joint];
                    xyDnnArray[frame - beginFrame] = poseRaw.GetScreenPose().JointPositionsPx[joint];
                    if (this.session.HasDepth) {
                        xyzDnnDepthArray[frame - beginFrame] = poseRaw.GetFilteredPose().JointPositionsM[joint];
                        xyDnnDepthArray[frame - beginFrame] = poseRaw.GetScreenPoseFiltered().JointPositionsPx[joint];
                    }
                    qDnnArray[frame - beginFrame] = poseRaw.GetWorldPose().JointRotations[joint];
                    if (poseRaw.GetBoundingBox().HasValue) {
                        var box = poseRaw.GetBoundingBox().Value;
                        // The box is packed as X, Y, Width, Height into a Vector4 so it can be
                        // smoothed like the other tracks.
                        bbDnnArray[frame - beginFrame] = new Vector4() { X = box.X, Y = box.Y, Z = box.Width, W = box.Height };
                    } else {
                        bbDnnArray[frame - beginFrame] = NumericsExtensions.InvalidVector4;
                    }
                } else {
                    xyzDnnArray[frame - beginFrame] = NumericsExtensions.InvalidVector3;
                    xyDnnArray[frame - beginFrame] = NumericsExtensions.InvalidVector2;
                    if (this.session.HasDepth) {
                        xyzDnnDepthArray[frame - beginFrame] = NumericsExtensions.InvalidVector3;
                        xyDnnDepthArray[frame - beginFrame] = NumericsExtensions.InvalidVector2;
                    }
                    qDnnArray[frame - beginFrame] = NumericsExtensions.InvalidQuaternion;
                    bbDnnArray[frame - beginFrame] = NumericsExtensions.InvalidVector4;

                    // The flag is set only when a Raw body pose exists but is invalid; a missing
                    // pose leaves it false.
                    if (poseRaw != null && poseRaw.IsValid == false) {
                        isOldXyzArray[frame - beginFrame] = true;
                    }
                }
            }

            // x, y, z array
            this.SmoothenPositions(xyzDnnArray, isOldXyzArray, numSmooth);
            // Every track of the joint shares the same flag array, so they are all segmented by
            // the same frame flags.
            this.SmoothenPositions(xyDnnArray, isOldXyzArray, numSmooth);
            this.SmoothenPositions(bbDnnArray, isOldXyzArray, numSmooth);
            this.SmoothenPositions(qDnnArray, isOldXyzArray, numSmooth);
            if (this.session.HasDepth) {
                this.SmoothenPositions(xyzDnnDepthArray, isOldXyzArray, numSmooth);
                this.SmoothenPositions(xyDnnDepthArray, isOldXyzArray, numSmooth);
            }

            PoseStore.PoseEntry poseFilteredAll;
            Vector3 xyz;
            Vector2 xy;
            Vector4 bb;
            Quaternion q;
            Vector3 xyzDepth;
            Vector2 xyDepth;

            for (frame3 = beginFrame; frame3 <= endFrame; frame3++) {
                frame2 = frame3 - beginFrame;

                xyz = xyzDnnArray[frame2];
                xy = xyDnnArray[frame2];
                bb = bbDnnArray[frame2];
                q = qDnnArray[frame2];
                // Without depth, the depth values are invalid markers, so they never by themselves
                // make a frame qualify for writing.
                xyzDepth = xyzDnnDepthArray == null ? NumericsExtensions.InvalidVector3 : xyzDnnDepthArray[frame2];
                xyDepth = xyDnnDepthArray == null ? NumericsExtensions.InvalidVector2 : xyDnnDepthArray[frame2];

                // A frame is written if any one of its smoothed values has no NaN; the others are
                // then written as they are, including NaN markers.
                if (!GeometryExtensions.HasNaN(xyz) || !GeometryExtensions.HasNaN(xy) || !NumericsExtensions.IsNaN(bb) || !GeometryExtensions.HasNaN(q) || !GeometryExtensions.HasNaN(xyzDepth) || !GeometryExtensions.HasNaN(xyDepth)) {
                    // A missing or invalid Filtered body pose is replaced by a fresh valid one
                    // with empty containers, which is added to the frame's Filtered entry and
                    // stored back.
                    if (!dataList[frame3].TryGetBodyPose(PoseStore.DnnPoseKind.Filtered, cameraIndex, out pose) || pose.IsValid == false) {
                        // if pose is not initialized
                        poseFilteredAll = dataList[frame3].GetOrCreateEntry(PoseStore.DnnPoseKind.Filtered);
                        pose = poseFilteredAll.GetOrCreateBodyPose(cameraIndex);
                        pose.IsValid = true;
                        pose.SetScreenPose(new PoseData2(PoseModels.BodyNvar34));
                        pose.SetWorldPose(new PoseData3(PoseModels.BodyNvar34));
                        if (this.session.HasDepth) {
                            pose.SetScreenPoseFiltered(new PoseData2(PoseModels.BodyNvar34));
                            pose.SetFilteredPose(new PoseData3(PoseModels.BodyNvar34));
                        }
                        poseFilteredAll.AddBodyPose(cameraIndex, pose);
                        dataList[frame3].ReplaceEntry(PoseStore.DnnPoseKind.Filtered, poseFilteredAll);
                    }
                    pose.GetWorldPose().JointPositionsM[joint] = xyz;
                    pose.GetWorldPose().JointRotations[joint] = q;
                    pose.GetScreenPose().JointPositionsPx[joint] = xy;
                    // Unpacks the smoothed Vector4 back into X, Y, Width and Height.
                    pose.SetBoundingBox(new brideRo.BoundingBox() { X = bb.X, Y = bb.Y, Width = bb.Z, Height = bb.W });
                    if (this.session.HasDepth) {
                        pose.GetScreenPoseFiltered().JointPositionsPx[joint] = xyDepth;
                        pose.GetFilteredPose().JointPositionsM[joint] = xyzDepth;
                    }
                }
            }
        }
    }

    /// <summary>
    /// SmoothPoses splits the array into segments. Each segment is copied with a margin of 2 by
    /// MirrorPad, run through ComputeTangents numSmooth times, and copied back over the segment,
    /// skipping the 2-element margin; with numSmooth 0 the values come back unchanged.
    /// </summary>
    void SmoothenPositions(Vector3[] xyzArray, bool[] isOldXyzArray, int numSmooth) {
        foreach (PoseGapFiller.FrameSegment segment in PoseGapFiller.SmoothPoses(xyzArray, this.minkowskiR, isOldXyzArray)) {
            Vector3[] xyzArrayGroup = SplineBase.MirrorPad(xyzArray, 2, segment.BeginFrame2, segment.EndFrame2);
            for (int i = 0; i < numSmooth; i++) {
                xyzArrayGroup = this.interpolator.ComputeTangents(xyzArrayGroup);
            }
            SplineBase.CopyInto<Vector3>(xyzArrayGroup, 2, xyzArray, segment.BeginFrame2);
        }
    }

    void SmoothenPositions(Vector2[] xyArray, bool[] isOldXyzArray, int numSmooth) {
        foreach (PoseGapFiller.FrameSegment segment in PoseGapFiller.SmoothPoses(xyArray, this.minkowskiR, isOldXyzArray)) {
            Vector2[] xyArrayGroup = SplineBase.MirrorPad(xyArray, 2, segment.BeginFrame2, segment.EndFrame2);
            for (int i = 0; i < numSmooth; i++) {
                xyArrayGroup = this.interpolator.ComputeTangents(xyArrayGroup);
            }
            SplineBase.CopyInto<Vector2>(xyArrayGroup, 2, xyArray, segment.BeginFrame2);
        }
    }

    void SmoothenPositions(Vector4[] xyzArray, bool[] isOldXyzArray, int numSmooth) {
        foreach (PoseGapFiller.FrameSegment segment in PoseGapFiller.SmoothPoses(xyzArray, this.minkowskiR, isOldXyzArray)) {
            Vector4[] xyzArrayGroup = SplineBase.MirrorPad(xyzArray, 2, segment.BeginFrame2, segment.EndFrame2);
            for (int i = 0; i < numSmooth; i++) {
                xyzArrayGroup = this.interpolator.ComputeTangents(xyzArrayGroup);
            }
            SplineBase.CopyInto<Vector4>(xyzArrayGroup, 2, xyzArray, segment.BeginFrame2);
        }
    }

    /// <summary>
    /// Same segment flow as the vector overloads, except that each pass uses ComputeSquadControls
    /// instead of ComputeTangents.
    /// </summary>
    void SmoothenPositions(Quaternion[] xyzArray, bool[] isOldXyzArray, int numSmooth) {
        foreach (PoseGapFiller.FrameSegment segment in PoseGapFiller.SmoothPoses(xyzArray, this.minkowskiR, isOldXyzArray)) {
            Quaternion[] xyzArrayGroup = SplineBase.MirrorPad(xyzArray, 2, segment.BeginFrame2, segment.EndFrame2);
            for (int i = 0; i < numSmooth; i++) {
                xyzArrayGroup = this.interpolator.ComputeSquadControls(xyzArrayGroup);
            }
            SplineBase.CopyInto<Quaternion>(xyzArrayGroup, 2, xyzArray, segment.BeginFrame2);
        }
    }

    /// <summary>
    /// Works only on frames whose Filtered body pose for the camera is valid. A frame counts as a
    /// new detection if its stored age differs from stamp, or if a valid Raw pose appears while the
    /// Filtered pose is marked visible. Each new detection flags a window of frames around it, and
    /// the second pass clears data in the flagged frames.
    /// </summary>
    void BridgeNullDnnPositions(int cameraIndex, IReadOnlyList<PoseStore> dataList, int beginFrame, int endFrame, int stamp) {
        PoseStore.BodyPose poseFiltered;
        int frameGroupIndexInOrigFrame;
        int frameGroupIndex;
        bool[] isToBridgeOldArray = new bool[endFrame - beginFrame + 1];
        PoseStore.PoseEntry dnnPoseAll;

        for (frameGroupIndexInOrigFrame = beginFrame; frameGroupIndexInOrigFrame <= endFrame; frameGroupIndexInOrigFrame++) {
            // for each frame

            if (dataList[frameGroupIndexInOrigFrame].TryGetBodyPose(PoseStore.DnnPoseKind.Filtered, cameraIndex, out poseFiltered) && poseFiltered.IsValid) {
                // Comparing with stamp before overwriting it below means a frame already stamped
                // with the same value is not treated as new again.
                bool hasDetectionNew = poseFiltered.GetAgeFrames() != stamp;

                PoseStore.BodyPose poseRaw;
                // With no valid Raw pose the Filtered pose is marked visible; once a valid Raw
                // pose returns, a visible pose is switched back to not visible and counts as a new
                // detection.
                if (dataList[frameGroupIndexInOrigFrame].TryGetBodyPose(PoseStore.DnnPoseKind.Raw, cameraIndex, out poseRaw) == false || poseRaw.IsValid == false) {
                    poseFiltered.SetVisible(true);
                } else {
                    if (poseFiltered.IsVisible()) {
                        poseFiltered.SetVisible(false);
                        hasDetectionNew = true;
                    }
                }
                if (hasDetectionNew) {
                    // Flags up to five frames on each side, clamped to the range: with the range 0
                    // to 100, frame 20 flags 15 through 25, and frame 2 flags 0 through 7.
                    for (frameGroupIndex = System.Math.Max(beginFrame, frameGroupIndexInOrigFrame - 5); frameGroupIndex <= System.Math.Min(endFrame, frameGroupIndexInOrigFrame + 5); frameGroupIndex++) {
                        isToBridgeOldArray[frameGroupIndex - beginFrame] = true;
                    }
                }
                poseFiltered.SetAgeFrames(stamp);
            }
        }
        // Runs after all frames are stamped, so overlapping windows from neighbouring detections
        // simply flag the same frames again.
        for (frameGroupIndex = beginFrame; frameGroupIndex <= endFrame; frameGroupIndex++) {
            if (isToBridgeOldArray[frameGroupIndex - beginFrame] == false) { continue; }
            if (dataList[frameGroupIndex].TryGetEntry(PoseStore.DnnPoseKind.Filtered, out dnnPoseAll)) {
                // if pose exists
                dnnPoseAll.SetPoseData(null);
                dnnPoseAll.SetPose3D(null);
                if (dnnPoseAll.GetBodyPoses().ContainsKey(cameraIndex)) {
                    dnnPoseAll.GetBodyPoses()[cameraIndex].SetRawPose(null);
                }
            }
        }
    }
}
