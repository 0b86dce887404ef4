/*
 * Exports a clip's poses from a motion capture session to a writer, with optional cameras and root
 * offsets. ExportWorker.Export reads frames, cameras and rig data through a Dispatcher, may align
 * the poses to the character's T-pose, resamples them to a target rate, may strip root
 * translation, may retarget, and then passes a PlaybackState to the writer. EvaluateClipGate,
 * ResolveTiming, GetClipFrames and StartExport do no work here: each puts this instance and its
 * arguments into an object array and passes it to the ResourceLoader invoker. The instance also
 * keeps a status string, and it writes the last export, import and session paths into the session.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Vector3 = SharpDX.Vector3;

internal sealed partial class CharacterClipSync
{
    private readonly MotionCaptureSession session;
    /// <summary>
    /// Polled by StorePaths after the paths are written, so the caller learns whether to stop.
    /// </summary>
    private readonly Func<bool> aborted;
    /// <summary>
    /// Used only by ConvertFPSRange to sample poses at new time points.
    /// </summary>
    private readonly IPoseInterpolator interpolator;
    private string statusText;

    public CharacterClipSync(MotionCaptureSession session, Func<bool> aborted, IPoseInterpolator interpolator)
    {
        this.session = session; this.aborted = aborted; this.interpolator = interpolator;
    }

    public string GetStatusText()
    {
        return statusText;
    }

    private void SetStatusText(string text)
    {
        statusText = text;
    }

    public bool EvaluateClipGate(
       evveTix.CharacterAnimation.TimelineClip clip,
       Func<string> getPath,
       VisibilityPredicate predicate,
       bool isAsync)
    {
        // The invoker receives arguments by position, so the order of this array must stay as it
        // is.
        object[] parameters = { this, clip, getPath, predicate, isAsync };
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "1Ujg%Yd(Js", parameters);
    }

    private static bool IsRejected(VisibilityPredicate predicate, ResourceDescriptorBase resource, MotionRetargeter retargeter)
    {
        // The bone mapping is attached only when both the view and the retargeter exist, so the
        // predicate sees the view mapped to the retargeted skeleton.
        if (resource.GetHostedView() != null && retargeter != null)
            resource.GetHostedView().Attach(retargeter.GetBoneMapping());
        return !predicate(resource.GetHostedView(), resource.IsDynamic());
    }

    private bool StorePaths(string exportPath, evveTix.CharacterAnimation.TimelineClip clip, IHostedView view)
    {
        session.SetLastExportPath(exportPath);
        // A null clip or view stores a null path instead of throwing.
        session.SetLastImportPath(clip == null ? null : clip.Description);
        session.SetLastSessionPath(view == null ? null : view.GetTitle());
        return aborted();
    }

    private PlaybackTiming ResolveTiming(evveTix.CharacterAnimation.TimelineClip clip, out Vector3 offset)
    {
        // Slot 2 carries the offset back out of the invoker.
        object[] parameters = { this, clip, default(Vector3) };
        ScriptEngine engine = ResourceLoader.GetInvoker();
        System.IO.Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (PlaybackTiming)engine.Invoke(stream, "", parameters);
        }
        finally
        {
            // This runs in finally, so the out parameter is assigned even when Invoke throws.
            offset = (Vector3)parameters[2];
        }
    }

    private ClipFrames GetClipFrames(PlaybackTiming timing)
    {
        object[] parameters = { this, timing };
        return (ClipFrames)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "kI7n/Yd(JG", parameters);
    }

    private void StartExport(string path, PlaybackTiming timing, ResourceDescriptorBase writer, MotionRetargeter retargeter, bool flag, Vector3 axis)
    {
        object[] parameters = { this, path, timing, writer, retargeter, flag, axis };
        ResourceLoader.GetInvoker().Execute(ResourceLoader.GetResourceStream(), ".CZapYd(JU", parameters);
    }

    private void ApplyHandKeyFrames(int beginFrame, int endFrame)
    {
        // Both hands get the same inclusive frame range.
        session.LHandKeyFrameHandler.ApplyRange(beginFrame, endFrame);
        session.RHandKeyFrameHandler.ApplyRange(beginFrame, endFrame);
    }

    private evveTix.CharacterAnimation.Pose3D[] Convert(PlaybackTiming anim)
    {
        // The second argument of Enumerable.Range is a count, so GetCurrentFrame acts as the clip
        // length here. For example, BeginFrame 10 with a value of 5 samples frames 10 to 14.
        return Enumerable.Range(anim.BeginFrame, anim.GetCurrentFrame()).Select(CalcPose3D).ToArray();
    }

    private static void SetFocus(evveTix.CharacterAnimation.Pose3D src, IEnumerable<evveTix.CharacterAnimation.Pose3D> dst, IEnumerable<evveTix.Optics.Camera> cameras)
    {
        // The motion is measured against the first pose of dst, so dst must not be empty, because
        // First() throws on an empty sequence.
        PoseUtilities.ComputeRelativeMotion(src, dst.First(), out var translation, out var rotation);
        var matrix = Matrix.Translation(translation) * Matrix.RotationQuaternion(rotation);
        // Cameras get the same translation and rotation as the poses, so they stay in place
        // relative to the character.
        PoseUtilities.TransformPoses(dst, matrix, rotation);
        if (cameras != null)
            foreach (var c in cameras)
            {
                c.Rotation = rotation * c.Rotation;
                c.Position = Vector3.TransformCoordinate(c.Position, matrix);
            }
    }

    private static void ApplyCoordinateTransform(Skeleton dcs, IEnumerable<evveTix.Optics.Camera> cameras)
    {
        if (cameras != null)
        {
            // The inverse of the skeleton's coordinate system is applied to the cameras, which
            // moves them into that skeleton's space.
            var cri = Quaternion.Invert(dcs.CoordinateSystemRotation);
            var cimw = Matrix.Invert(dcs.CoordinateSystemTransform);
            foreach (var c in cameras)
            {
                c.Rotation = cri * c.Rotation;
                c.Position = Vector3.TransformCoordinate(c.Position, cimw);
            }
        }
    }

    private evveTix.CharacterAnimation.Pose3D[] ConvertFPSRange(evveTix.CharacterAnimation.Pose3D[] poses, float originalfps, float targetfps)
    {
        // Rates within 0.01 of each other return the same array without resampling.
        if (MathUtil.WithinEpsilon(originalfps, targetfps, 0.01f))
            return poses;

        // For example, 120 poses at 30 fps resampled to 60 fps gives floor(120 / 30 * 60) = 240
        // samples. The result is never less than one sample.
        int q = Math.Max((int)Math.Floor((double)(poses.Length / originalfps * targetfps)), 1);

        return Enumerable.Range(0, q).Select(idx =>
        {
            // Sample idx is taken at idx / targetfps seconds.
            return interpolator.Interpolate(poses, originalfps, cytaRia.TimeSpanHelper.FromSecondsPrecise(idx / targetfps));
        }).ToArray();
    }

    private evveTix.CharacterAnimation.Pose3D CalcPose3D(int frame)
    {
        var frameInfo = session.Project.GetFrames()[frame];
        // Export changes these poses in place through SetFocus and root stripping, so each pose is
        // taken through Clone().
        return frameInfo.KeyPose1.Clone();
    }

    private sealed class ExportWorker
    {
        /// <summary>
        /// Controls only whether hand keyframes are applied first; all other session reads go
        /// through the dispatcher either way.
        /// </summary>
        public bool runOnUi;
        public Dispatcher dispatcher;
        public CharacterClipSync owner;
        public PlaybackTiming clip;
        public bool exportCameras;
        public bool alignToTPose;
        /// <summary>
        /// Despite its name, this is used as a rate in frames per second. A value of zero or less
        /// falls back to the clip's own rate.
        /// </summary>
        public float resampleInterval;
        public bool stripRootTranslation;
        public bool recordRootOffsets;
        public Vector3 rootAxis;
        public MotionRetargeter retargeter;
        public ResourceDescriptorBase writer;
        public bool useRefPoseAsFirstFrame;
        public string outputPath;
        public bool rethrowErrors;

        internal void Export()
        {
            if (runOnUi)
                dispatcher.Invoke(new Action(ApplyKeyFrames));

            evveTix.CharacterAnimation.Pose3D[] poses = dispatcher.Invoke(new Func<evveTix.CharacterAnimation.Pose3D[]>(SamplePoses));
            evveTix.Optics.Camera[] cameras = exportCameras
                ? dispatcher.Invoke(new Func<evveTix.Optics.Camera[]>(CloneCameras))
                : null;

            if (alignToTPose)
                SetFocus(dispatcher.Invoke(new Func<evveTix.CharacterAnimation.Pose3D>(GetTPose)), poses, cameras);

            if (resampleInterval <= 0f)
                resampleInterval = (float)(1d / clip.GetFrameDuration().TotalSeconds);
            poses = owner.ConvertFPSRange(poses, (float)(1d / clip.GetFrameDuration().TotalSeconds), resampleInterval);

            Vector3[] rootOffsets = null;
            if (stripRootTranslation)
            {
                if (recordRootOffsets)
                    rootOffsets = new Vector3[poses.Length];

                // This is the mean root position over all poses, with height ignored.
                Vector3 mean = Vector3.Zero;
                for (int i = 0; i < poses.Length; i++)
                    mean += poses[i].Translation / (float)poses.Length;
                mean.Y = 0f;

                // Displacement along rootAxis from the first pose to the last, divided by the pose
                // count. For example, with rootAxis (1,0,0), three poses and X running from 0 to
                // 6, the step is 2, so the origins are 0, 2 and 4.
                Vector3 step = rootAxis * Vector3.Dot(rootAxis, poses[poses.Length - 1].Translation - poses[0].Translation) / (float)poses.Length;
                Vector3 origin = poses[0].Translation;
                origin.Y = 0f;
                for (int i = 0; i < poses.Length; i++)
                {
                    // Each pose keeps only its motion relative to an origin that moves at a steady
                    // rate, and its height is left as it was.
                    poses[i].Translation = poses[i].Translation - origin;
                    if (rootOffsets != null)
                        rootOffsets[i] = origin - mean;
                    origin += step;
                }

                PoseSmoothing.SmoothPoses(poses, rootOffsets, owner.session.Character3D.Bones.Count, resampleInterval);
            }

            evveTix.CharacterAnimation.Pose3D[] output;
            Skeleton skeleton;
            if (retargeter != null)
            {
                // The ref overload may change rootOffsets, and the PlaybackState below uses that
                // value.
                output = rootOffsets == null ? retargeter.RetargetPoses(poses) : retargeter.RetargetPoses(poses, ref rootOffsets);
                skeleton = retargeter.GetBoneMapping();
                writer.SetResourceKind(retargeter.retargetMode);
                writer.SetResourceName(retargeter.GetProfileName());
            }
            else
            {
                output = poses;
                // With no retargeter, the rig is built from the session's own character on the
                // dispatcher thread.
                skeleton = dispatcher.Invoke(new Func<Skeleton>(CreateRig));
            }

            if (useRefPoseAsFirstFrame)
                output[0] = skeleton.RefPose.Clone();

            ApplyCoordinateTransform(skeleton, cameras);

            var state = new PlaybackState();
            state.SetSession(skeleton);
            state.SetPoses(output);
            state.SetPoints(rootOffsets);
            // This converts the rate back to a frame interval. For example, 30 fps gives about
            // 0.0333 s.
            state.SetFrameInterval(cytaRia.TimeSpanHelper.FromSecondsPrecise((double)(1f / resampleInterval)));
            state.SetIsEnabled(stripRootTranslation);
            state.SetCameras(cameras);

            try
            {
                writer.Initialize(outputPath, state);
            }
            catch (ApplicationException ex)
            {
                // A bare throw keeps the original stack trace. Exceptions that are not
                // ApplicationException are never caught here.
                if (rethrowErrors)
                    throw;
                // BeginInvoke shows the dialog without making the worker wait for it.
                dispatcher.BeginInvoke(new Action(() =>
                    MessageDialog.ShowError(ResourceStrings4.GetString(-194637923), ex.Message)));
            }
        }

        internal void ApplyKeyFrames()
        {
            // The end frame is inclusive and matches the range that Convert samples.
            owner.ApplyHandKeyFrames(clip.BeginFrame, clip.BeginFrame + clip.GetCurrentFrame() - 1);
        }

        internal evveTix.CharacterAnimation.Pose3D[] SamplePoses()
        {
            return owner.Convert(clip);
        }

        internal evveTix.Optics.Camera[] CloneCameras()
        {
            return owner.session.Scene.Cameras.Select(c => c.Clone()).ToArray();
        }

        internal evveTix.CharacterAnimation.Pose3D GetTPose()
        {
            return owner.session.Character3D.TPose;
        }

        internal Skeleton CreateRig()
        {
            return SkeletonHelper.BuildSkeleton(owner.session.Character3D, null);
        }
    }

    private sealed class FrameFilter
    {
        public PlaybackTiming timing;

        internal bool Matches(IDataProbe probe)
        {
            // Lets a single timing be passed to code that filters probes by calling Matches.
            return probe.TryAccept(timing);
        }
    }
}
