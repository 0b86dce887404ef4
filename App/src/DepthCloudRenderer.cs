/*
 * Each frame it skins the character, draws the capsules, clears a float buffer and runs one
 * compute dispatch per camera over that camera's slice of the source's index range, then passes
 * the total index count to the deformer. The source render target supplies indices, per-camera
 * start offsets, a buffer and a texture. The capsule renderer supplies the bone buffer and the
 * capsule floats. Prepare stores the session and vertex count, then re-uploads the index count and
 * offsets through OnSizeChanged. ConfigurePipeline picks a technique by vertex count and reads the
 * thread group size that Update divides by, so it has to run before Update.
 */
using System;

using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Toolkit.Content;

using Buffer = SharpDX.Toolkit.Graphics.Buffer;

public sealed class DepthCloudRenderer : SkinnedMeshBase
{
    private IRenderTarget source;
    /// <summary>
    /// Threads per group, read from the effect in ConfigurePipeline; Update divides each camera's
    /// index count by it to get the number of groups.
    /// </summary>
    private int threadGroupSize;

    // GPU resources to discard them in the end or interruption
    private readonly CapsuleSkinRenderer capsuleRenderer;
    /// <summary>
    /// The capsule renderer's Prepare fills these 2048 floats, the same capacity given to the
    /// renderer, and UploadCapsules sends them to the effect.
    /// </summary>
    private float[] capsuleData;
    /// <summary>
    /// The array length comes from an effect parameter, so the shader sets how many camera offsets
    /// fit; UploadOffsets copies at most this many.
    /// </summary>
    private readonly uint[] cameraOffsets;

    public DepthCloudRenderer(SessionSnapshot session, ContentManager content, int capacity = 128, bool usePrimaryEffect = false, IRenderTarget target = null) : base(session, content, capacity, usePrimaryEffect)
    {
        PrimaryEffect = GraphicsExtensions.LoadEffect(content, ResourceStrings4.GetString(-194605306));
        SecondaryEffect = GraphicsExtensions.LoadEffect(content, ResourceStrings4.GetString(-194605222));
        ActiveEffect = (usePrimaryEffect ? PrimaryEffect : SecondaryEffect);

        // setup buffers
        capsuleRenderer = new CapsuleSkinRenderer(content, Character, Skinner, 2048);
        // Which parameter gets the bone buffer depends on the compact-layout check;
        // ConfigurePipeline makes the same check when it picks the technique.
        if (capsuleRenderer.HasCompactBoneBuffer())
        {
            ActiveEffect.Parameters[ResourceStrings4.GetString(-194605567)].SetResource<Buffer>(capsuleRenderer.BoneBuffer);
        }
        else
        {
            ActiveEffect.Parameters[ResourceStrings4.GetString(-194605509)].SetResource<Buffer>(capsuleRenderer.BoneBuffer);
        }

        capsuleData = new float[2048];
        BoneTable = new SkinnedMeshBase.BoneEntry[1024];

        cameraOffsets = new uint[ActiveEffect.Parameters[ResourceStrings4.GetString(-194605476)].GetValue<uint>()];
        // When no target is given, a MultiCameraRenderer over the current session becomes the
        // source.
        SetSource(target ?? new MultiCameraRenderer(GetSession(), content));
    }

    public IRenderTarget GetSource()
    {
        return source;
    }

    private void SetSource(IRenderTarget a)
    {
        source = a;
    }

    protected override int ComputeBoneCount()
    {
        return GetSource().GetCount();
    }

    protected override void RebuildBoneTable()
    {
        GetSource().Begin();
        RenderTarget = new TexturePostProcessor(Content, ResourceStrings4.GetString(-194605445), PixelFormats2.Rgba32Float, GetSession().GetCameras()[0].ResolutionWidth, GetSession().GetCameras()[0].ResolutionHeight);
        RenderTarget.GetEffect().Parameters[ResourceStrings4.GetString(-194524943)].SetValue<float>(TextureShiftWriter.DefaultScale);
        RenderTarget.GetEffect().Parameters[ResourceStrings4.GetString(-194524245)].SetResource<SamplerState>(Device.SamplerStates.PointClamp);
    }

    protected override float GetBlendFactor()
    {
        // The first camera decides the base: 1 for Azure Kinect, 0.5 otherwise. For example, with
        // 4 source items and IsSupported false, Azure Kinect gives 1 * 4 / 2048 ≈ 0.00195.
        var num = ((GetSession().GetCameras()[0].SpecDepthSensorModel == velveMex.SpecDepthSensorModel.AzureKinect) ? 1 : 0.5f);
        if (CameraOverlayRenderer2.IsSupported) return num / (4 * GetSource().GetCount() * TextureShiftWriter.DefaultScale);
        return num * GetSource().GetCount() / 2048f;
    }

    public override void SetSource(IFloatBufferProvider a)
    {
        // The argument is cast to IBuffered<Quaternion>, so a provider without that interface
        // throws InvalidCastException.
        Skinner.SetRotationBuffer(((IBuffered<Quaternion>)a).GetBuffer());
    }

    public override void Prepare(SessionSnapshot a, int c)
    {
        SetSession(a);
        VertexCount = c;
        // Re-uploads the source's index count and camera offsets for the new session.
        OnSizeChanged();
    }

    public override void Configure(bool a, ExpansionLevels c, int e, bool h = false)
    {
        base.Configure(a, c, e, false);
        GetSource().SetVisible(a);
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194605425)].SetResource<Buffer>(GetSource().GetBuffer());
    }

    private void UploadCapsules()
    {
        capsuleRenderer.Prepare(GetSession(), Skinner.GetMatrixBuffer(), CurrentPose, UsesPrimaryEffect(), VertexCount, capsuleData);
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194605422)].SetValue(capsuleData);
    }

    public override void ConfigurePipeline()
    {
        base.ConfigurePipeline();
        UploadCapsules();
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194525864)].SetValue(capsuleRenderer.GetCapsuleCount());
        if (capsuleRenderer.HasCompactBoneBuffer())
        {
            // The technique name is a prefix plus the vertex count, so the effect must define a
            // technique for every vertex count in use.
            ActiveEffect.CurrentTechnique = ActiveEffect.Techniques[ResourceStrings4.GetString(-194605387) + VertexCount.ToString()];
        }
        else
        {
            ActiveEffect.CurrentTechnique = ActiveEffect.Techniques[ResourceStrings4.GetString(-194605340) + VertexCount.ToString()];
        }

        threadGroupSize = (int)ActiveEffect.Parameters[ResourceStrings4.GetString(-194606837)].GetValue<uint>();
    }

    protected override void OnSizeChanged()
    {
        // The source is flushed first; the index count and offsets read after that are the values
        // uploaded.
        GetSource().Flush();

        int value = GetSource().GetIndexCount();
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194606832)].SetValue(value);
        UploadOffsets();
    }

    private void UploadOffsets()
    {
        // upload offset list
        Array.Copy(GetSource().GetIndices(), cameraOffsets, Math.Min(GetSource().GetIndices().Length, cameraOffsets.Length));
        ActiveEffect.Parameters[ResourceStrings4.GetString(-194606814)].SetValue(cameraOffsets);
    }

    protected override void DisposeManaged()
    {
        capsuleRenderer.Dispose();
        base.DisposeManaged();
    }

    protected override void DisposeBuffers()
    {
        base.DisposeBuffers();
        // The source can be null at this point, so it is released only when present.
        if (GetSource() != null) GetSource().Release();
    }

    public override void Update()
    {
        Skinner.ApplyPass();
        capsuleRenderer.Draw();
        // The float buffer is zeroed before any per-camera dispatch writes to it.
        Device.Clear((SharpDX.Direct3D11.UnorderedAccessView)FloatBuffer, Vector4.Zero);
        for (int num = 0; num < GetSession().GetCameras().Count; num++)
        {
            ActiveEffect.Parameters[ResourceStrings4.GetString(-194525033)].SetValue(num);
            // Camera num covers indices from its offset to the next camera's offset, and the last
            // camera runs to the total index count. With offsets {0, 300, 700} and 1000 indices,
            // the ranges are 300, 400 and 300.
            int num2 = ((num >= GetSession().GetCameras().Count - 1) ? GetSource().GetIndexCount() : (int)GetSource().GetIndices()[num + 1]) - (int)GetSource().GetIndices()[num];
            if (num2 > 0)
            {
                // Rounds up, so 300 indices with 64 threads per group need 5 groups; cameras with
                // empty ranges get no dispatch.
                int num3 = (int)Math.Ceiling(num2 / (double)threadGroupSize);
                GraphicsDeviceExtensions.ApplyComputeAndDispatch(ActiveEffect, num3);
            }
        }

        // After the per-camera passes, the deformer runs once over every index.
        Deformer.DispatchKernel(GetSource().GetIndexCount(), VertexCount);
    }

    protected override void OnBeforeRender()
    {
        capsuleRenderer.Draw();
        Texture2DBase value = GetSource().GetTexture();
        // Draws only when the source currently has a texture.
        if (value != null) RenderTarget.Draw(value);
    }
}
