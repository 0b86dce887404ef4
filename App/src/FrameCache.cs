/*
 * Records a motion-capture session's settings so they can later be written back to it, and adds
 * two separate helpers. These settings are the current frame, the filter pass count, ground
 * correction, camera scale, scene and batch-editor state, per-frame filters and an optional root
 * transform. FrameCache is built from a session. Reconcile compares it with the session's newer
 * state and either returns a replacement cache or refreshes itself and returns null. ApplyTo then
 * pushes the stored values back and reports whether anything changed. PingPongEffect alternates
 * rendering between two targets, and ResourceProxy3 forwards each of its members to a script
 * engine invocation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using evveTix.CharacterAnimation;
using SharpDX;

internal sealed partial class FrameCache
{
    /// <summary>
    /// Frame index taken from the session; ApplyTo restores it only when it lies in [0,
    /// FramesCount).
    /// </summary>
    private int currentFrame;
    private readonly SceneSnapshot groundHeight;
    private readonly int trajectoryFilterPasses;
    private readonly float groundHeightCorrection;
    private readonly float cameraSystemScale;
    private readonly BoneBindingKey batchOutput;
    /// <summary>
    /// The root translation and rotation are only used when both have values; while they are
    /// stored, Reconcile always builds a replacement cache.
    /// </summary>
    private Vector3? rootTranslation;
    private Quaternion? rootRotation;
    /// <summary>
    /// Holds one filter per frame index, keyed by frame; entries are only added for frames inside
    /// the session and are never overwritten once present.
    /// </summary>
    private readonly IDictionary<int, ProjectFilter> axisY2DPreview = new Dictionary<int, ProjectFilter>();

    /// <summary>
    /// The constructors chain, each private overload taking one more piece already computed, so
    /// Reconcile can hand over what it built instead of recomputing it.
    /// </summary>
    public FrameCache(MotionCaptureSession project)
        : this(project, new SceneSnapshot(project))
    {
    }

    private FrameCache(MotionCaptureSession project, SceneSnapshot groundHeight)
        : this(project, groundHeight, new BoneBindingKey(project.BatchEditor))
    {
    }

    private FrameCache(MotionCaptureSession project, SceneSnapshot groundHeight, BoneBindingKey batchOutput)
        : this(project, groundHeight, batchOutput, null)
    {
    }

    private FrameCache(MotionCaptureSession project, SceneSnapshot groundHeight,
        BoneBindingKey batchOutput, IDictionary<int, ProjectFilter> axisY2DPreview)
    {
        if (project == null)
            throw new ArgumentNullException("project");

        this.groundHeight = groundHeight;
        this.trajectoryFilterPasses = project.TrajectoryFilterPasses;
        this.groundHeightCorrection = project.GroundHeightCorrection;
        this.cameraSystemScale = project.CameraSystemScale;
        this.batchOutput = batchOutput;

        CreateSettings(project, axisY2DPreview);
    }
    /// <summary>
    /// Used by CloneFor: scalar settings, scene snapshot and batch key come from the target
    /// session, while the current frame and frame set come from src, with filters rebuilt against
    /// the target.
    /// </summary>
    private FrameCache(MotionCaptureSession project, FrameCache src)
    {
        this.groundHeight = new SceneSnapshot(project);
        this.trajectoryFilterPasses = project.TrajectoryFilterPasses;
        this.groundHeightCorrection = project.GroundHeightCorrection;
        this.cameraSystemScale = project.CameraSystemScale;
        this.batchOutput = new BoneBindingKey(project.BatchEditor);
        // The stored transform is passed through RestoreRootMotionTransform once here, and ApplyTo
        // passes it through again before use.
        if (src.rootTranslation.HasValue && src.rootRotation.HasValue)
        {
            var t = src.rootTranslation.Value;
            var r = src.rootRotation.Value;
            RestoreRootMotionTransform(ref t, ref r);
            this.rootTranslation = t;
            this.rootRotation = r;
        }
        this.currentFrame = src.currentFrame;
        // Only the frame keys are copied; AddAxisY2DPreview drops frames outside the target
        // session and constructs fresh filters for the rest.
        foreach (var frame in src.axisY2DPreview.Keys)
        {
            AddAxisY2DPreview(project, frame, null);
        }
    }

    /// <summary>
    /// Ensures a filter exists for the current frame and for every frame of the visualizer's strobe
    /// range, reusing entries from the given dictionary where it has them.
    /// </summary>
    private void CreateSettings(MotionCaptureSession project, IDictionary<int, ProjectFilter> axisY2DPreview)
    {
        currentFrame = project.CurrentFrame;
        AddAxisY2DPreview(project, currentFrame, axisY2DPreview);
        if (project.Scene != null)
        {
            if (project.Scene.Character3DVisualizer != null)
            {
                TimelineClip range = project.Scene.Character3DVisualizer.StrobeRange;
                if (range != null)
                {
                    var endFrame = range.EndFrame;
                    // The range is inclusive: BeginFrame 3 and EndFrame 5 visit 3, 4 and 5, and
                    // AddAxisY2DPreview skips any of these outside the session.
                    for (var frame = range.BeginFrame; frame <= endFrame; frame++)
                    {
                        AddAxisY2DPreview(project, frame, axisY2DPreview);
                    }
                }
            }
        }
    }

    private void AddAxisY2DPreview(MotionCaptureSession project, int frame, IDictionary<int, ProjectFilter> axisY2DPreview)
    {
        if (0 <= frame && frame < project.FramesCount &&
            !this.axisY2DPreview.ContainsKey(frame))
        {
            ProjectFilter preview = null;
            if (axisY2DPreview != null)
            {
                axisY2DPreview.TryGetValue(frame, out preview);
            }
            // A frame missing from the supplied dictionary, or one with a null entry, gets a newly
            // constructed filter.
            this.axisY2DPreview[frame] = preview ?? new ProjectFilter(project, frame);
        }
    }

    /// <summary>
    /// Returns a replacement cache when the session differs in a way the cache cannot absorb,
    /// otherwise updates this instance and returns null; each later check reuses the pieces the
    /// earlier checks built.
    /// </summary>
    public FrameCache Reconcile(MotionCaptureSession project)
    {
        // && binds tighter than ||, so a stored root transform on its own forces a full rebuild.
        if (rootTranslation != null && rootRotation != null ||
            trajectoryFilterPasses != project.TrajectoryFilterPasses ||
            groundHeightCorrection != project.GroundHeightCorrection ||
            cameraSystemScale != project.CameraSystemScale)
        {
            return new FrameCache(project);
        }
        SceneSnapshot groundHeight = new SceneSnapshot(project);
        if (groundHeight != this.groundHeight)
        {
            return new FrameCache(project, groundHeight);
        }
        BoneBindingKey batchOutput = new BoneBindingKey(project.BatchEditor);
        if (batchOutput != this.batchOutput)
        {
            return new FrameCache(project, groundHeight, batchOutput);
        }
        // Filters rebuilt so far are collected here; on a mismatch this partial dictionary goes to
        // the replacement cache, so those frames are not built again.
        var axisY2DPreview = new Dictionary<int, ProjectFilter>();
        ProjectFilter preview;
        var extLine = GetExternalLine(project);
        foreach (var src in this.axisY2DPreview.Values)
        {
            preview = new ProjectFilter(project, src.SubjectIndex);
            axisY2DPreview[preview.SubjectIndex] = preview;
            if (!ProjectFilter.AreEquivalent(preview, src, extLine))
            {
                return new FrameCache(project, groundHeight, batchOutput, axisY2DPreview);
            }
        }
        // Every filter matched, so the cache is refilled from the new filters; frames outside the
        // current frame and strobe range, such as ones added by EnsureFrameRange, are dropped.
        this.axisY2DPreview.Clear();
        CreateSettings(project, axisY2DPreview);
        return null;
    }
    /// <summary>
    /// Collects the depth of every bone that descends from neither hand, in the order of Bones, for
    /// the equivalence check.
    /// </summary>
    private int[] GetExternalLine(MotionCaptureSession project)
    {
        var except1 = project.Character3D.Bones.Except(project.Character3D.RHand.Descendants);
        var except2 = except1.Except(project.Character3D.LHand.Descendants);
        return except2.Select(x => x.GetDepth()).ToArray();
    }

    /// <summary>
    /// Adds filters for the inclusive range frame..metric, clamped to the session: -2 and 100 with
    /// 50 frames yield 0..49, and a start past the end adds nothing.
    /// </summary>
    public void EnsureFrameRange(MotionCaptureSession project, int frame, int metric)
    {
        if (project == null)
        {
            throw new ArgumentNullException("project");
        }
        frame = Math.Max(0, frame);
        metric = Math.Min(project.FramesCount - 1, metric);
        for (var i = frame; i <= metric; i++)
        {
            AddAxisY2DPreview(project, i, null);
        }
    }

    /// <summary>
    /// An identity transform is ignored and leaves any earlier stored value; a zero translation
    /// with a non-identity rotation is still stored.
    /// </summary>
    public void SetRootTransform(Vector3 translation, Quaternion rotation)
    {
        if (translation != Vector3.Zero || rotation != Quaternion.Identity)
        {
            this.rootTranslation = translation;
            this.rootRotation = rotation;
        }
    }

    /// <summary>
    /// Writes the cached state back in a fixed order and returns true if any step changed the
    /// session; the filter pass count is applied last, after poses and per-frame filters.
    /// </summary>
    public bool ApplyTo(MotionCaptureSession mocapProject)
    {
        if (mocapProject == null)
            throw new ArgumentNullException("project");
        bool changed = false;

        if (mocapProject.CurrentFrame != currentFrame)
        {
            // An out-of-range cached frame is skipped without error.
            if (currentFrame >= 0 && currentFrame < mocapProject.FramesCount)
            {
                mocapProject.CurrentFrame = currentFrame;
                changed = true;
            }
        }
        if (groundHeightCorrection != mocapProject.GroundHeightCorrection)
        {
            mocapProject.GroundHeightCorrection = groundHeightCorrection;
            changed = true;
        }
        if (cameraSystemScale != mocapProject.CameraSystemScale)
        {
            mocapProject.CameraSystemScale = cameraSystemScale;
            changed = true;
        }
        if (groundHeight.Update(mocapProject))
        {
            changed = true;
        }
        if (batchOutput.TryBindTo(mocapProject.BatchEditor))
        {
            changed = true;
        }
        // The stored transform is not cleared, so each ApplyTo call transforms the poses again and
        // reports a change.
        if (rootTranslation != null && rootRotation != null)
        {
            var t = rootTranslation.Value;
            var r = rootRotation.Value;
            RestoreRootMotionTransform(ref t, ref r);
            mocapProject.TransformPoses(t, r, false);
            changed = true;
        }
        // Frames are visited in ascending order, and every filter is called, because the result is
        // only ORed into changed.
        foreach (var ios in from f in axisY2DPreview.Keys orderby f select f)
        {
            if (axisY2DPreview[ios].IsAffectedBy(mocapProject))
                changed = true;
        }
        // The new pass count is assigned before ApplyFilterPasses runs.
        if (trajectoryFilterPasses != mocapProject.TrajectoryFilterPasses)
        {
            mocapProject.TrajectoryFilterPasses = trajectoryFilterPasses;
            mocapProject.ApplyFilterPasses();
            changed = true;
        }
        return changed;
    }

    /// <summary>
    /// Sets translation to the negated translation rotated by rotation, then conjugates the
    /// rotation, both in place.
    /// </summary>
    private static void RestoreRootMotionTransform(ref Vector3 translation, ref Quaternion rotation)
    {
        translation = -Vector3.Transform(translation, rotation);
        rotation.Conjugate();
    }

    public FrameCache CloneFor(MotionCaptureSession mocapProject)
    {
        if (mocapProject == null)
            throw new ArgumentNullException(ResourceStrings4.GetString(-194611574));
        return new FrameCache(mocapProject, this);
    }
}

/// <summary>
/// Keeps two render targets so each pass writes to a different one from the pass before; the first
/// is the base pass's own target.
/// </summary>
public sealed class PingPongEffect : RenderPass
{
    protected readonly SharpDX.Toolkit.Graphics.RenderTarget2D[] rt;
    /// <summary>
    /// Index into rt of the target the next pass renders to, alternating 0 and 1.
    /// </summary>
    protected int CurrentIndex = 0;
    protected SharpDX.Toolkit.Graphics.EffectParameter TextureParameter;
    /// <summary>
    /// Texture returned by the latest ApplyPass, reset to null by ClearTargets.
    /// </summary>
    public SharpDX.Toolkit.Graphics.Texture2DBase Output;

    protected PingPongEffect(SharpDX.Toolkit.Content.ContentManager content, string effectName,
        SharpDX.Toolkit.Graphics.PixelFormat pixelFormat,
        int width, int height)
        : base(content, effectName, pixelFormat, width, height)
    {
        rt = new SharpDX.Toolkit.Graphics.RenderTarget2D[2];
        rt[0] = target;
        rt[1] = GraphicsExtensions.CreateRenderTarget(device, width, height, pixelFormat,
            SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource | SharpDX.Toolkit.Graphics.TextureFlags.RenderTarget, 1);
        CurrentIndex = 0;
        target = rt[CurrentIndex];
        TextureParameter = effect.Parameters["textureResource"];
    }

    public override void Dispose()
    {
        for (var i = 0; i < rt.Length; i++)
        {
            rt[i].Dispose();
        }
        base.Dispose();
    }
    /// <summary>
    /// Binds and clears each target to black in turn, then unbinds them so no target stays bound.
    /// </summary>
    public void ClearTargets()
    {
        for (var i = 0; i < rt.Length; i++)
        {
            device.SetRenderTargets(rt[i]);
            device.Clear(SharpDX.Color.Black);
        }
        device.ResetTargets();
        Output = null;
    }

    /// <summary>
    /// Binds the input, runs the effect opaquely and then switches targets: the first call returns
    /// the result of rendering with rt[0] set and leaves rt[1] as target, so the returned texture
    /// can be fed to the next call.
    /// </summary>
    public SharpDX.Toolkit.Graphics.Texture2DBase ApplyPass(SharpDX.Toolkit.Graphics.Texture2D inputTexture)
    {
        TextureParameter.SetResource(inputTexture);
        device.SetBlendState(device.BlendStates.Opaque);

        Output = Apply6();
        CurrentIndex++;
        CurrentIndex %= 2;
        target = rt[CurrentIndex];
        return Output;
    }
}

/// <summary>
/// Holds the storage and data given to it; every member passes the resource stream, a key string
/// and an argument array starting with this instance to the script engine and casts the returned
/// object.
/// </summary>
internal sealed class ResourceProxy3 : IDataProbe, ISource
{
    private readonly IProjectStorage storage;
    private readonly byte[] data;

    public ResourceProxy3(IProjectStorage storage, byte[] data)
    {
        this.storage = storage;
        this.data = data;
    }

    string ISource.Name
    {
        get
        {
            return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "X0f=EYd(L.", new object[] { this });
        }
    }

    int ISource.GetIndex()
    {
        return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "6F=21Yd(L+", new object[] { this });
    }

    string ISource.GetDescription()
    {
        return (string)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "RC'E3Yd(L#", new object[] { this });
    }

    AssetDescriptor ISource.GetResult()
    {
        return (AssetDescriptor)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "6F=21Yd(M'", new object[] { this });
    }

    bool ISource.HasValue()
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "gpFN!Yd(Ll", new object[] { this });
    }

    /// <summary>
    /// The out value travels in args[2] and is read back in finally, so it is assigned even when
    /// Invoke throws.
    /// </summary>
    bool IDataProbe.TryFindEntry(ExportOptions options, out SemanticVersion version)
    {
        object[] args = new object[3];
        args[0] = this;
        args[1] = options;
        args[2] = default(SemanticVersion);
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.Invoke(stream, "", args);
        }
        finally
        {
            version = (SemanticVersion)args[2];
        }
    }

    bool IDataProbe.TryVerify(ExportOptions options, out bool result)
    {
        object[] args = new object[3];
        args[0] = this;
        args[1] = options;
        args[2] = false;
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.Invoke(stream, "", args);
        }
        finally
        {
            result = (bool)args[2];
        }
    }

    bool IDataProbe.TryAccept(PlaybackTiming timing)
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "G-n]eYd(Jh", new object[] { this, timing });
    }

    /// <summary>
    /// As above, with the out value carried in args[1].
    /// </summary>
    bool IDataProbe.TryGetState(out bool state)
    {
        object[] args = new object[2];
        args[0] = this;
        args[1] = false;
        ScriptEngine engine = ResourceLoader.GetInvoker();
        Stream stream = ResourceLoader.GetResourceStream();
        try
        {
            return (bool)engine.Invoke(stream, "GI4ffYd(Jt", args);
        }
        finally
        {
            state = (bool)args[1];
        }
    }

    /// <summary>
    /// The nullable index is boxed into the argument array, so a null index arrives as a null
    /// element.
    /// </summary>
    bool IDataProbe.HasIndex(int? index)
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "@'mAOYd(J_", new object[] { this, index });
    }

    bool IDataProbe.IsOpen()
    {
        return (bool)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "8$o_6Yd(M!", new object[] { this });
    }

    byte[] IDataProbe.GetPayload()
    {
        return (byte[])ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "#ILqKYd(JH", new object[] { this });
    }

    public int GetCount()
    {
        return (int)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), ",IFngYd(Kn", new object[] { this });
    }

    public AssetCategory GetInfo()
    {
        return (AssetCategory)ResourceLoader.GetInvoker().Invoke(ResourceLoader.GetResourceStream(), "`3ct^Yd(JU", new object[] { this });
    }
}
