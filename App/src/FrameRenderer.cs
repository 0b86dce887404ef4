/*
 * Drives a skinned-character shading pass that works over every camera in the session.
 * RebuildBoneTable sets up the shared state that the later calls read through Background: the
 * ActorShadowRenderer, the camera-count effect parameter, the quad renderer and a float render
 * target. Configure, SetPoses and ConfigurePipeline fill the per-camera colour array _frontColors
 * and copy it to a GPU buffer. OnSizeChanged solves the bone masses, fills _wrappedColors and
 * renders shadows, then hands the resulting index list to the effect. Update dispatches the
 * compute work over those indices, and OnBeforeRender draws the current camera's range of quads.
 */
using cytaRia;
using evveTix.CharacterAnimation;
using SharpDX.Toolkit.Graphics;
using System;

public sealed class FrameRenderer : SkinnedMeshBase
{
    private IIndexSource _background;

    /// <summary>
    /// One slot per bone for each camera, 128 slots per camera; its length is fixed when the object
    /// is built.
    /// </summary>
    private float[] _frontColors;
    /// <summary>
    /// GPU copy of _frontColors, shared with the shadow renderer and refreshed with Discard after
    /// each refill.
    /// </summary>
    private Buffer<float> _frontColorsBuffer;
    /// <summary>
    /// Same length as _frontColors, filled by CalculateFrontColors and sent whole as one effect
    /// parameter.
    /// </summary>
    private float[] _wrappedColors;

    private readonly BoneInstanceRenderer _boneRenderer;
    private EffectRenderer _effectRenderer;
    private readonly SpriteQuadRenderer _quadRenderer;
    private readonly SharpDX.Toolkit.Graphics.Buffer _outputBuffer;

    private int _backgroundWidth;

    private int _backgroundHeight;

    /// <summary>
    /// When true, only the current camera is rendered and drawn, and the effect's camera count is
    /// set to 1.
    /// </summary>
    private bool _runThroughCharacter;

    private BodyMassSolver _massSolver;
    private SkinnedMeshBuilder2 _meshBuilder;

    /// <summary>
    /// Holds one colour weight for each of up to 128 bones per camera. The bone renderer and mass
    /// solver are not made here: their classes have no constructors in the source.
    /// </summary>
    public FrameRenderer(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, int capacity = 128, bool usePrimaryEffect = false)
        : base(session, content, capacity, usePrimaryEffect)
    {
        _quadRenderer = new SpriteQuadRenderer(content);
        // With 3 cameras this gives 384 floats; CalculateFrontColors refuses bone counts above 128
        // so that each camera stays within its own block.
        _frontColors = new float[128 * session.GetCameras().Count];
        _wrappedColors = new float[_frontColors.Length];
        _frontColorsBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<float>(Device, _frontColors.Length);
    }

    private IIndexSource Background => _background;

    private void SetBackgroundSkeletonTexture(IIndexSource value)
    {
        _background = value;
    }

    protected override void RebuildBoneTable()
    {
        // The resolution of camera 0 is used for the shadow renderer and the render target,
        // whatever the other cameras report.
        _backgroundWidth = GetSession().GetCameras()[0].ResolutionWidth;
        _backgroundHeight = GetSession().GetCameras()[0].ResolutionHeight;
        // The shadow renderer reads the bone instance buffer and the front-colour GPU buffer
        // directly, so both must exist before this call.
        SetBackgroundSkeletonTexture(new ActorShadowRenderer(Content, _backgroundWidth, _backgroundHeight, GetSession().GetCameras().Count, ActorShadowRenderer.RenderMode.ShadowsAndBlending, _boneRenderer.InstanceBuffer, _frontColorsBuffer));

        ActiveEffect.Parameters[ResourceStrings4.GetString(-194551851)].SetValue((uint)GetSession().GetCameras().Count);

        ActorShadowRenderer shadowRenderer = Background as ActorShadowRenderer;
        // Integer division, so any remainder is dropped: a RawDataSize of 10 with Reserved 4 gives
        // 2.
        _quadRenderer.Initialize(shadowRenderer.RawDataSize / Reserved, shadowRenderer.GetVertexBuffer());

        RenderTarget = new TexturePostProcessor(Content, ResourceStrings4.GetString(-194606660), PixelFormats2.Rgba32Float, GetSession().GetCameras()[0].ResolutionWidth, GetSession().GetCameras()[0].ResolutionHeight);

        // Point clamp sampling reads the float target texel by texel, without filtering between
        // texels.
        RenderTarget.GetEffect().Parameters[ResourceStrings4.GetString(-194524245)].SetResource(Device.SamplerStates.PointClamp);
    }

    protected override int ComputeBoneCount()
    {
        // Throws if RebuildBoneTable has not yet set Background to an ActorShadowRenderer.
        return ((ActorShadowRenderer)Background).RawDataSize;
    }

    protected override float GetBlendFactor()
    {
        return 4f;
    }

    /// <summary>
    /// Scales the product a·s/(a+s) by e^(−d/(a+s)). For d=2, a=1 and s=1, the sum is 2 and the
    /// result is 0.5·e^−1 ≈ 0.184. If a and s sum to zero, float division gives NaN or infinity
    /// rather than an exception.
    /// </summary>
    public static float ComputeFalloff(float farPlaneDistance, float backgroundColorSaturation, float scatterDistance)
    {
        float totalFade = backgroundColorSaturation + scatterDistance;
        return (float)(backgroundColorSaturation * scatterDistance * Math.Exp(-farPlaneDistance / totalFade) / totalFade);
    }

    /// <summary>
    /// For example, 3 gives 1.5.
    /// </summary>
    public static float HalfValue(float saturationColor)
    {
        float f = saturationColor;
        return f / 2;
    }

    /// <summary>
    /// Needs RebuildBoneTable to have run first, because Background is cast to ActorShadowRenderer
    /// and used with no null check. Masses are recomputed only when levels is not null.
    /// </summary>
    public override void Configure(bool displayed, ExpansionLevels levels, int visorId, bool runThroughCharacter = false)
    {
        base.Configure(displayed, levels, visorId, runThroughCharacter);
        if (levels != null)
        {
            _massSolver.ComputeMass(levels);
        }
        _runThroughCharacter = runThroughCharacter;
        _quadRenderer.BindBuffer(FloatBuffer);

        ActorShadowRenderer shadowRenderer = Background as ActorShadowRenderer;
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194524417)].SetResource(shadowRenderer.GetVertexBuffer());
        // Runs last, so the bone renderer sees the run-through flag stored above.
        UploadFrontcolors();
    }

    /// <summary>
    /// Fills _wrappedColors camera by camera, using the bone count as the stride. The tree is
    /// walked from its first level when the primary effect is in use and from its last level
    /// otherwise. Nothing happens when no pose is set.
    /// </summary>
    private void CalculateFrontColors()
    {
        if (CurrentPose == null)
        {
            return;
        }

        // A stride above 128 would run past the 128 slots that each camera has in the array.
        if (_boneRenderer.GetBoneCount() > 128)
        {
            throw new ArgumentException();
        }

        for (int i = 0; i < GetSession().GetCameras().Count; i++)
        {
            int a = 0;
            if (UsesPrimaryEffect())
            {
                foreach (GaussianTreeNode b in CurrentPose.GetFirstLevel())
                {
                    CalculateBoneColor(ref a, b, i);
                }
            }
            else
            {
                foreach (GaussianTreeNode b in CurrentPose.GetLastLevel())
                {
                    CalculateBoneColor(ref a, b, i);
                }
            }
        }

        ActiveEffect.Parameters[ResourceStrings4.GetString(-194606653)].SetValue(_wrappedColors);
    }

    /// <summary>
    /// Walks the tree depth first and numbers nodes in pre-order through index. A depth-0 node
    /// takes its solved weight; every other node gets 1 and then recurses into its children.
    /// Example, camera 1 with a bone count of 10: a parent with two leaves writes slot 10 = 1, slot
    /// 11 = weight of the first leaf, slot 12 = weight of the second leaf.
    /// </summary>
    private void CalculateBoneColor(ref int index, GaussianTreeNode bone, int camIdx)
    {
        if (bone.GetDepth() == 0)
        {
            _wrappedColors[_boneRenderer.GetBoneCount() * camIdx + index++] = _massSolver.GetBoneWeight(bone, camIdx);
            return;
        }

        _wrappedColors[_boneRenderer.GetBoneCount() * camIdx + index++] = 1;
        foreach (GaussianTreeNode part in bone.GetChildren())
        {
            CalculateBoneColor(ref index, part, camIdx);
        }
    }

    /// <summary>
    /// The bone renderer first refills _frontColors, then the array is copied to the GPU, and only
    /// after that is the appearance applied with the same bone count.
    /// </summary>
    private void UploadFrontcolors()
    {
        _boneRenderer.Apply(GetSession(), Skinner.GetMatrixBuffer(), CurrentPose, UsesPrimaryEffect(), VertexCount, _frontColors, _runThroughCharacter);
        _frontColorsBuffer.SetData(_frontColors, 0, 0, 0, SetDataOptions.Discard);
        ((ActorShadowRenderer)Background).ApplyAppearance(_boneRenderer.GetBoneCount(), GetSession().GetSelectedAppearance(), GetSession().GetLight());
    }

    public override void ConfigurePipeline()
    {
        base.ConfigurePipeline();
        UploadFrontcolors();
        // Refreshes the uploaded colours before the bone count and technique are chosen, so they
        // match the current pose.
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194525864)].SetValue(_boneRenderer.GetBoneCount());
        if (_boneRenderer.UsesWideElements())
        {
            // The technique name is a prefix chosen by element width, followed by the vertex
            // count.
            ActiveEffect.CurrentTechnique = ActiveEffect.Techniques[ResourceStrings4.GetString(-194524502) + VertexCount.ToString()];
        }
        else
        {
            ActiveEffect.CurrentTechnique = ActiveEffect.Techniques[ResourceStrings4.GetString(-194524456) + VertexCount.ToString()];
        }

        // Replaces the camera count set in RebuildBoneTable: it is 1 in run-through mode and the
        // full camera count otherwise.
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194551851)].SetValue((uint)(_runThroughCharacter ? 1 : GetSession().GetCameras().Count));
    }

    protected override void DisposeManaged()
    {
        DisposableHelper.SafeDispose(new object[] { _frontColorsBuffer, _boneRenderer, _effectRenderer, _quadRenderer, _outputBuffer });
        base.DisposeManaged();
    }

    protected override void DisposeBuffers()
    {
        base.DisposeBuffers();
        // Background is released together with the buffers, not during managed disposal.
        DisposableHelper.SafeDispose(Background);
    }

    /// <summary>
    /// An empty array throws, because poses[0] is read. When the first pose has no appearance, only
    /// the base update happens.
    /// </summary>
    public override void SetPoses(PoseStore[] poses)
    {
        base.SetPoses(poses);
        if (poses[0].Appearance != null)
        {
            for (int i = 0; i < poses.Length; i++)
            {
                CurrentPose.Notify(poses[i].Appearance);
                // Each pose fills its own slice i of _frontColors, and the array is uploaded once
                // after the loop.
                _boneRenderer.BuildTree(CurrentPose, UsesPrimaryEffect(), _frontColors, i);
            }
            _frontColorsBuffer.SetData(_frontColors, 0, 0, 0, SetDataOptions.Discard);
            _boneRenderer.SetTechnique(poses.Length);
            ((ActorShadowRenderer)Background).DisableLighting();
        }
    }

    protected override void OnSizeChanged()
    {
        // Skips all work until a background exists and the session has at least one foreground
        // frame.
        if (Background == null || GetSession().Foreground == null || GetSession().Foreground.Length == 0)
        {
            return;
        }

        _massSolver.Solve();
        CalculateFrontColors();
        ActorShadowRenderer shadowRenderer = Background as ActorShadowRenderer;

        if (shadowRenderer.UsesShadows())
        {
            // A clone of the selected pose is wrapped as a single pose for the skinner, and then
            // the bone renderer draws with technique 1.
            Pose3D pose = GetSession().GetSelectedPose().Clone();
            PoseStore[] poses = new PoseStore[1];
            poses[0] = new PoseStore();
            poses[0].KeyPose1 = pose;
            Skinner.UpdatePoses(poses);
            _boneRenderer.DrawWithTechnique(1);
        }

        if (_runThroughCharacter)
        {
            shadowRenderer.RenderSingle(GetSession().Foreground[GetSession().GetCurrentCameraIndex()], GetSession().Background[GetSession().GetCurrentCameraIndex()], IsMirrored);
        }
        else
        {
            shadowRenderer.RenderCascades(GetSession().Foreground, GetSession().Background, IsMirrored);
        }

        // Publishes the index count and the per-camera index offsets that Update and
        // OnBeforeRender rely on.
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194606832)].SetValue((uint)Background.GetIndexCount());
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194606814)].SetValue(Background.GetIndices());
    }

    public override void Update()
    {
        Skinner.ApplyPass();
        _boneRenderer.Draw();
        // The float buffer is cleared to zero before the compute dispatch writes into it for this
        // frame.
        Device.Clear((SharpDX.Direct3D11.UnorderedAccessView)FloatBuffer, SharpDX.Vector4.Zero);

        // With no indices, both dispatches are skipped.
        if (Background.GetIndexCount() > 0)
        {
            GraphicsDeviceExtensions.ApplyComputeAndDispatch(ActiveEffect, Background.GetIndexCount());
        }

        if (Background.GetIndexCount() > 0)
        {
            Deformer.DispatchKernel(Background.GetIndexCount(), VertexCount);
        }
    }

    protected override void OnBeforeRender()
    {
        RenderTarget.Clear();
        RenderTarget.GetEffect().Parameters[ResourceStrings4.GetString(-194613197)].SetValue(GetSession().GetCurrentCameraIndex());
        Device.SetRenderTargets((SharpDX.Direct3D11.RenderTargetView)RenderTarget.GetTarget());

        ActorShadowRenderer shadowRenderer = Background as ActorShadowRenderer;
        SpriteQuadRenderer quadRenderer = _quadRenderer;
        // In run-through mode every index is drawn starting from 0. Otherwise drawing starts at
        // the current camera's offset and covers that camera's delta.
        uint start = _runThroughCharacter ? 0u : shadowRenderer.GetIndices()[GetSession().GetCurrentCameraIndex()];
        uint count = _runThroughCharacter ? (uint)shadowRenderer.GetIndexCount() : shadowRenderer.GetOffsetDelta(GetSession().GetCurrentCameraIndex());
        // The float cast keeps the aspect ratio from being truncated by integer division.
        quadRenderer.DrawQuads(start, count, true, shadowRenderer.GetTextureWidth() / (float)shadowRenderer.GetScaledHeight());
    }
}
