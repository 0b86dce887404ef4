using System;
using System.Collections.Generic;
using System.Linq;
using evveTix.Optics;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed partial class MultiViewRenderer2 : DeformerBase
{
    protected readonly GraphicsDevice Device;
    protected readonly CharacterBatchRenderer2 CharacterBatch;

    protected readonly int Width;
    protected readonly int Height;
    protected readonly int CharacterCount;
    protected readonly Color ClearColor;

    protected readonly PixelFormat TargetFormat;
    protected readonly RenderTarget2D ColorTarget;

    protected readonly DepthStencilBuffer DepthBuffer;
    /// <summary>
    /// Covers all batchSize * camera-count slices, so a single clear resets depth for every camera
    /// and every character at once.
    /// </summary>
    protected readonly SharpDX.Direct3D11.DepthStencilView DepthView;  // one view shared by all cameras

    protected ReductionPipeline Reduction;

    /// <summary>
    /// The effect and technique names are resolved at run time from resource IDs.
    /// </summary>
    protected readonly string EffectName = ResourceStrings4.GetString(-194613063);
    public bool RenderAllViews = true;

    protected readonly CameraTextureEffect[] Filters;
    protected readonly Texture2DBase[] FilteredTextures;
    protected readonly DepthStencilBuffer[] ViewDepthBuffers;
    protected readonly RenderTarget2D[] ViewTargets;
    protected readonly Texture2DBase[] ViewOutputs;

    protected readonly Texture2D DefaultTexture;
    /// <summary>
    /// One entry per batch slot; sized to the batch, not to the camera count.
    /// </summary>
    protected readonly float[] WeightBuffer;

    protected readonly TextureBlendEffect Effect;
    protected readonly TexturePostProcessor ForegroundFilter;
    protected readonly TexturePostProcessor BackgroundFilter;
    protected readonly TexturePostProcessor[] ViewWarpers;

    protected readonly List<Camera> Cameras;

    public MultiViewRenderer2(SessionSnapshot scene, ContentManager contentManager, int textureSize, string[] cameraNames, int batchSize)
        : base(scene)
    {
        Device = GraphicsDeviceExtensions.GetGraphicsDevice(contentManager);

        Width = textureSize;
        Height = textureSize;
        CharacterCount = batchSize;
        Cameras = new List<Camera>();

        // Cameras are cloned so per-frame updates in CopyCameras write into private copies rather
        // than the session's cameras.
        for (int i = 0; i < GetSession().GetCameras().Count; i++)
        {
            var addMe = GetSession().GetCameras()[i].Clone();
            Cameras.Add(addMe);
        }

        // Depth video needs a float target for depth values; colour video uses a signed 8-bit
        // single channel.
        TargetFormat = GetSession().GetIsDepthVideo() ? PixelFormats2.R16Float : PixelFormat.R8.SNorm;

        // Slice layout is camera-major: slice = cameraIndex * batchSize + characterIndex. For
        // example, 3 cameras and a batch of 8 give 24 slices, and camera 2 starts at slice 16.
        ColorTarget = GraphicsExtensions.CreateRenderTarget(
            Device,
            Width,
            Height,
            TargetFormat,
            TextureFlags.ShaderResource | TextureFlags.RenderTarget,
            batchSize * Cameras.Count
            );

        DepthBuffer = GraphicsExtensions.CreateDepthStencilBuffer(
            Device,
            ColorTarget.Width,
            ColorTarget.Height,
            DepthFormat.Depth16,
            false,
            batchSize * Cameras.Count);

        // A Texture2DArray view spanning every slice lets one bound depth view serve all cameras
        // in a pass.
        SharpDX.Direct3D11.DepthStencilViewDescription dsvd;
        dsvd = new SharpDX.Direct3D11.DepthStencilViewDescription()
        {
            Format = DepthBuffer.DepthFormat,
            Flags = SharpDX.Direct3D11.DepthStencilViewFlags.None,
            Dimension = SharpDX.Direct3D11.DepthStencilViewDimension.Texture2DArray,
        };
        dsvd.Texture2DArray.MipSlice = 0;
        dsvd.Texture2DArray.ArraySize = batchSize * Cameras.Count;
        dsvd.Texture2DArray.FirstArraySlice = 0;
        DepthView = new SharpDX.Direct3D11.DepthStencilView(Device, DepthBuffer, dsvd);

        ClearColor = new Color(0);

        Device.SetDepthStencilState(Device.DepthStencilStates.Default);
        Device.SetBlendState(Device.BlendStates.Opaque);

        Device.Clear(ColorTarget, ClearColor);
        Device.Clear(DepthView, SharpDX.Direct3D11.DepthStencilClearFlags.Depth, 1f, 0);

        Device.ResetTargets();

        Effect = new TextureBlendEffect(contentManager, EffectName, Width, Height);
        if (GetSession().GetIsDepthVideo())
        {
            Effect.GetEffect().CurrentTechnique = Effect.GetEffect().Techniques[ResourceStrings4.GetString(-194612934)];
        }
        else
        {
            Effect.GetEffect().CurrentTechnique = Effect.GetEffect().Techniques[ResourceStrings4.GetString(-194612886)];
        }

        // Warp targets are four times the camera resolution; RenderPreview scales the spine box by
        // the same factor of 4.
        ViewWarpers = new TexturePostProcessor[GetSession().GetCameras().Count];
        for (int i = 0; i < GetSession().GetCameras().Count; i++)
        {
            ViewWarpers[i] = new TexturePostProcessor(contentManager, ResourceStrings4.GetString(-194525461), PixelFormats2.Rgba8Unorm, GetSession().GetCameras()[i].ResolutionWidth * 4, GetSession().GetCameras()[i].ResolutionHeight * 4);
        }

        ForegroundFilter = new TexturePostProcessor(contentManager, ResourceStrings4.GetString(-194525461), PixelFormats2.Rgba32Float, Width, Height);
        BackgroundFilter = new TexturePostProcessor(contentManager, ResourceStrings4.GetString(-194525461), PixelFormats2.Rgba32Float, Width, Height);

        WeightBuffer = new float[batchSize];
        CharacterBatch = new CharacterBatchRenderer2(GetSession().GetSelectedCharacter(), contentManager, batchSize, cameraNames, GetSession().GetCameras());
        CharacterBatch.SetXorEnabled(true);
        CharacterBatch.SetZPass(GetSession().GetIsDepthVideo());

        // Filters and FilteredTextures exist only for depth video and stay null otherwise. Every
        // use of them must be guarded by GetIsDepthVideo.
        if (GetSession().GetIsDepthVideo())
        {
            Filters = new CameraTextureEffect[Cameras.Count];
            FilteredTextures = new Texture2DBase[Cameras.Count];
            for (int i = 0; i < Cameras.Count; i++)
            {
                Filters[i] = new CameraTextureEffect(contentManager, PixelFormats2.R32Float, Cameras[i].ResolutionWidth, Cameras[i].ResolutionHeight, 1d);
            }
        }

        ViewTargets = new RenderTarget2D[Cameras.Count];
        ViewDepthBuffers = new DepthStencilBuffer[Cameras.Count];

        ViewOutputs = new Texture2DBase[Cameras.Count];

        // This 1x1 value of 100 matches the clear value of the per-view targets. A view with no
        // other characters therefore reads the same as a cleared one.
        DefaultTexture = GraphicsExtensions.CreateTextureFromData<float>(Device, 1, 1, PixelFormats2.R32Float, new float[1] { 100f }, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);

        for (int index = 0; index < Cameras.Count; index++)
        {
            ViewTargets[index] = GraphicsExtensions.CreateRenderTarget(Device, Cameras[index].ResolutionWidth, Cameras[index].ResolutionHeight, PixelFormats2.R32Float, TextureFlags.ShaderResource | TextureFlags.RenderTarget, 1);
            ViewDepthBuffers[index] = GraphicsExtensions.CreateDepthStencilBuffer(Device, Cameras[index].ResolutionWidth, Cameras[index].ResolutionHeight, DepthFormat.Depth16, true, 1);
            ViewOutputs[index] = null;

            // Start each per-view target cleared to 100 with depth 1, before any other-character
            // pass has run.
            Device.SetRenderTargets(ViewDepthBuffers[index], ViewTargets[index]);
            Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Vector4(100f, 100f, 100f, 100f), 1f, 0);
        }

        // The reduction reads ColorTarget directly, so it depends on the camera-major slice layout
        // above.
        Reduction = new ReductionPipeline(contentManager, batchSize, Cameras.Count, ColorTarget);
        // Fills the skinning buffers with T-poses so the batch holds valid data before the first
        // RenderPoses call.
        InitializeBatch();
    }

    public int GetWidth()
    {
        return Width;
    }

    public int GetHeight()
    {
        return Height;
    }

    public SkinningRenderer GetPoseBatch()
    {
        return CharacterBatch.skinningFilter.AbsPoseBatch;
    }

    public RenderTarget2D GetOutputTarget()
    {
        return null;
    }

    protected override void DisposeManaged()
    {
        ColorTarget.Dispose();
        DepthBuffer.Dispose();
        DepthView.Dispose();
        DefaultTexture.Dispose();
        Effect.Dispose();
        ForegroundFilter.Dispose();
        BackgroundFilter.Dispose();
        CharacterBatch.Dispose();
        Reduction.Dispose();

        IEnumerable<IDisposable> disposables = ViewWarpers.Cast<IDisposable>();
        // Filters is null when the session is not depth video.
        if (Filters != null)
        {
            disposables = disposables.Concat(Filters);
        }

        disposables = disposables.Concat(ViewTargets).Concat(ViewDepthBuffers);
        foreach (IDisposable disposable in disposables)
        {
            disposable.Dispose();
        }

        base.DisposeManaged();
    }

    private void InitializeBatch()
    {
        var poses = new PoseStore[CharacterCount];
        for (int i = 0; i < poses.Length; i++)
        {
            poses[i] = new PoseStore();
            poses[i].KeyPose1 = GetSession().GetSelectedCharacter().TPose.Clone();
        }

        CharacterBatch.SetLightPosition(GetSession().GetLight().Position);
        CharacterBatch.SetAmbientLevel(GetSession().GetLight().AmbientLightIntensity);
        CharacterBatch.ApplyAppearance(GetSession().GetSelectedAppearance());
        CharacterBatch.SetCameras(GetSession().GetCameras());
        CharacterBatch.UpdateSkinning(poses);

        Device.Clear(ColorTarget, ClearColor);
        Device.Clear(DepthView, SharpDX.Direct3D11.DepthStencilClearFlags.Depth, 1f, 0);
        Device.ResetTargets();
    }

    /// <summary>
    /// Weights are applied only after rendering, because accumulation reads the reduction output of
    /// the same pass.
    /// </summary>
    public override void RenderPoses(PoseStore[] skeletons, double[] weights)
    {
        RenderPoses(skeletons);
        ApplyWeights(weights);
    }

    private void CopyCameras()
    {
        for (int i = 0; i < Cameras.Count; i++)
        {
            GetSession().GetCameras()[i].CopyTo(Cameras[i]);
        }
    }

    public void RenderPoses(PoseStore[] skeletons)
    {
        RenderPoses(skeletons, (PoseSampler)null);
    }

    /// <summary>
    /// Skinning has to be updated before RenderView, which draws from the skinned buffers.
    /// </summary>
    public void RenderPoses(PoseStore[] skeletons, PoseSampler sampler)
    {
        CharacterBatch.UpdateSkinning(skeletons);
        RenderView(skeletons, sampler);
        Device.ResetTargets();
    }

    protected void RenderView(PoseStore[] skeletons, PoseSampler sampler)
    {
        // Throws NotSupportedException if any pose carries its own cameras.
        bool direct = CanRenderDirect(skeletons);

        Device.Clear(ColorTarget, ClearColor);
        Device.SetRenderTargets(DepthView, ColorTarget);
        SetupDefaultStates();
        Device.Clear(DepthView, SharpDX.Direct3D11.DepthStencilClearFlags.Depth, 1f, 0);
        Device.SetBlendState(Device.BlendStates.Opaque);

        // When all views are rendered, every camera draws the full batch size. A single view draws
        // only skeletons.Length instances.
        if (RenderAllViews)
        {
            for (int i = 0; i < Cameras.Count; i++)
            {
                BindViewInputs(i);
                int count = CharacterCount;
                if (direct)
                {
                    DrawBatch(i, skeletons, count);
                }
                else
                {
                    DrawBatchWithAppearance(i, skeletons, count);
                }
            }
        }
        else
        {
            int cameraIndex = GetSession().GetCurrentCameraIndex();
            BindViewInputs(cameraIndex);
            int count = skeletons.Length;
            if (direct)
            {
                DrawBatch(cameraIndex, skeletons, count);
            }
            else
            {
                DrawBatchWithAppearance(cameraIndex, skeletons, count);
            }
        }

        // Targets must be unbound before the reduction samples ColorTarget as a shader input.
        Device.ResetTargets();
        Reduction.RunReduction();
        Device.ResetShaderStages();
    }

    public Half4[] ReadPixels(int arraySlice)
    {
        return ColorTarget.GetData<Half4>(arraySlice, 0);
    }

    /// <summary>
    /// Direct drawing is possible only when no pose overrides the appearance. Poses with their own
    /// cameras are rejected outright.
    /// </summary>
    protected static bool CanRenderDirect(PoseStore[] skeletons)
    {
        bool res = true;
        for (int i = 0; i < skeletons.Length; i++)
        {
            if (skeletons[i].Appearance != null || skeletons[i].Cameras != null)
            {
                res = false;
            }

            if (skeletons[i].Cameras != null)
            {
                throw new NotSupportedException();
            }
        }

        return res;
    }

    protected void SetupDefaultStates()
    {
        Device.SetDepthStencilState(Device.DepthStencilStates.Default);
        Device.SetRasterizerState(Device.RasterizerStates.CullFront);
    }

    /// <summary>
    /// For depth video this returns the filtered texture, which is only valid after ApplyFilters
    /// has run for the current frame.
    /// </summary>
    protected Texture2DBase GetForegroundTexture(int index)
    {
        Texture2DBase res = null;
        if (GetSession().Foreground != null)
        {
            res = GetSession().GetIsDepthVideo() ? FilteredTextures[index] : GetSession().Foreground[index];
        }

        return res;
    }

    protected Texture2D GetBackgroundTexture(int index)
    {
        Texture2D res = null;
        if (GetSession().Background != null)
        {
            res = (Texture2D)GetSession().Background[index];
        }

        return res;
    }

    /// <summary>
    /// Binds per-camera inputs. ViewOutputs[index] holds the other characters' render, or null
    /// while that target is being drawn.
    /// </summary>
    protected void BindViewInputs(int index)
    {
        CharacterBatch.Background = GetBackgroundTexture(index);
        CharacterBatch.Foreground = GetForegroundTexture(index);
        CharacterBatch.SetOtherCharactersTexture(ViewOutputs[index]);
    }

    public void ApplyWeights(double[] weights)
    {
        Reduction.AccumulateResults(weights);
    }

    /// <summary>
    /// Order matters here. Cameras are copied first, then other characters are rendered, then
    /// filters run, then cameras, light and appearance are refreshed for the selected character.
    /// </summary>
    public override void SetFrame(int frame)
    {
        base.SetFrame(frame);
        CopyCameras();
        RenderMultiCharacterViews();
        ApplyFilters();
        UpdateCameras();
    }

    protected void UpdateCameras()
    {
        CopyCameras();
        CharacterBatch.SetCameras(Cameras);
        CharacterBatch.SetLightPosition(GetSession().GetLight().Position);
        CharacterBatch.SetAmbientLevel(GetSession().GetLight().AmbientLightIntensity);
        CharacterBatch.ApplyAppearance(GetSession().GetSelectedAppearance());
    }

    /// <summary>
    /// Runs only when depth video has both foreground and background. In every other case
    /// FilteredTextures keeps its previous contents.
    /// </summary>
    protected void ApplyFilters()
    {
        if (GetSession().GetIsDepthVideo() && GetSession().Background != null && GetSession().Foreground != null)
        {
            for (int i = 0; i < GetSession().Foreground.Length; i++)
            {
                FilteredTextures[i] = Filters[i].RenderWithCamera(GetSession().Foreground[i], (Texture2D)GetSession().Background[i], Cameras[i]);
            }
        }
    }

    /// <summary>
    /// With more than one character, every other character is drawn once into each camera's view
    /// target. The result lets the selected character be judged against occluders.
    /// </summary>
    protected void RenderMultiCharacterViews()
    {
        if (GetSession().GetCharacters().Length > 1)
        {
            CharacterBatch.SetCameras(Cameras);
            CharacterBatch.SetLightPosition(GetSession().GetLight().Position);
            CharacterBatch.SetAmbientLevel(GetSession().GetLight().AmbientLightIntensity);

            var single = new PoseStore[1];
            single[0] = new PoseStore();

            for (int i = 0; i < Cameras.Count; i++)
            {
                // The output is cleared to null while its target is bound for writing, so the same
                // texture is never also bound as an input.
                ViewOutputs[i] = null;
                Device.SetRenderTargets(ViewDepthBuffers[i], ViewTargets[i]);
                Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Vector4(100f, 100f, 100f, 100f), 1f, 0);
            }

            for (int c = 0; c < GetSession().GetCharacters().Length; c++)
            {
                // The selected character is the one being fitted, so it is left out of the
                // occluder image.
                if (c == GetSession().SelectedCharacterIndex)
                {
                    continue;
                }

                CharacterBatch.ApplyAppearance(GetSession().GetCharacterFrames()[c].Appearance);
                single[0].KeyPose1 = GetSession().GetCharacterFrames()[c].KeyPose1;
                CharacterBatch.UpdateSkinning(single);
                // Simple mode stays on for occluder drawing only and is switched off again after
                // the loop.
                CharacterBatch.SetSimpleMode(true);

                for (int j = 0; j < Cameras.Count; j++)
                {
                    Device.SetRenderTargets(ViewDepthBuffers[j], ViewTargets[j]);
                    Device.SetDepthStencilState(Device.DepthStencilStates.Default);
                    Device.SetRasterizerState(Device.RasterizerStates.CullFront);
                    Device.SetBlendState(Device.BlendStates.Opaque);

                    Camera camera = Cameras[j];
                    CharacterBatch.Draw(camera.View, camera.Projection, camera.Position, camera.Direction);
                    CharacterBatch.DrawInstances(1);
                    CharacterBatch.ResetBuffers();
                }
            }

            Device.ResetShaderStages();
            Device.ResetTargets();
            CharacterBatch.SetSimpleMode(false);

            // The view targets are exposed only after all characters are drawn and the targets are
            // unbound.
            for (int i = 0; i < Cameras.Count; i++)
            {
                ViewOutputs[i] = ViewTargets[i];
            }

            return;
        }

        // With a single character, every view samples the constant 100 texture, which is the same
        // value as an empty cleared view.
        for (int i = 0; i < Cameras.Count; i++)
        {
            ViewOutputs[i] = DefaultTexture;
        }
    }

    public override Texture2DBase GetPreviewTexture()
    {
        ApplyFilters();
        return RenderPreview(GetSession().GetCurrentCameraIndex());
    }

    private Texture2DBase RenderPreview(int cameraIndex)
    {
        var skeletons = new PoseStore[1];
        skeletons[0] = new PoseStore();
        skeletons[0].KeyPose1 = GetSession().GetSelectedCharacter().CurrentPose.Clone();

        Texture2DBase rendered = RenderFrame(cameraIndex, skeletons, 1);

        // Used both as the blend destination and as the full extent that the warp maps back onto.
        var fullRect = new FloatRectangle(0f, 0f, (float)Width, (float)Height);
        FloatRectangle spineBox = ComputeSpineBounds.ComputeSpineBox(GetSession().GetSelectedCharacter(), skeletons[0].KeyPose1, GetSession().GetCameras()[cameraIndex]);

        Texture2DBase background = null;
        Texture2DBase foreground = null;
        if (GetSession().Background != null)
        {
            background = BackgroundFilter.DrawInBounds((Texture2D)GetSession().Background[cameraIndex], fullRect, spineBox);
        }

        if (GetSession().Foreground != null)
        {
            foreground = ForegroundFilter.DrawInBounds(GetSession().GetIsDepthVideo() ? FilteredTextures[cameraIndex] : GetSession().Foreground[cameraIndex], fullRect, spineBox);
        }

        // Without a background, the rendered image stands in for both inputs so the blend still
        // has valid textures.
        if (background == null)
        {
            background = rendered;
            foreground = rendered;
        }

        // Points the blend at this camera's first slice, cameraIndex * CharacterCount, matching
        // the ColorTarget layout.
        Effect.GetEffect().Parameters[ResourceStrings4.GetString(-194613197)].SetValue((float)(cameraIndex * CharacterCount));
        Texture2DBase blended = Effect.RenderBounded(rendered, background, foreground, fullRect, fullRect);

        ViewWarpers[cameraIndex].Draw(GetForegroundTexture(cameraIndex));
        // Scaled by 4 to match the warp targets, which are built at four times the camera
        // resolution.
        var scaledBox = new FloatRectangle(spineBox.X * 4f, spineBox.Y * 4f, spineBox.Width * 4f, spineBox.Height * 4f);
        Texture2DBase res = ViewWarpers[cameraIndex].DrawInBounds(blended, scaledBox, fullRect);

        Device.ResetTargets();
        return res;
    }

    protected Texture2DBase RenderFrame(int cameraIndex, PoseStore[] skeletons, int count)
    {
        BindViewInputs(cameraIndex);
        // Cameras, light and appearance are refreshed before skinning and drawing, so the preview
        // reflects the current session state.
        UpdateCameras();
        CharacterBatch.UpdateSkinning(skeletons);
        bool direct = CanRenderDirect(skeletons);

        Device.Clear(ColorTarget, ClearColor);
        Device.Clear(DepthView, SharpDX.Direct3D11.DepthStencilClearFlags.Depth, 1f, 0);
        SetupDefaultStates();
        Device.SetRenderTargets(DepthView, ColorTarget);
        Device.SetBlendState(Device.BlendStates.Opaque);

        if (direct)
        {
            DrawBatch(cameraIndex, skeletons, count);
        }
        else
        {
            DrawBatchWithAppearance(cameraIndex, skeletons, count);
        }

        Device.ResetTargets();
        Device.ResetShaderStages();
        return ColorTarget;
    }

    private void DrawBatch(int cameraIndex, PoseStore[] skeletons, int count)
    {
        CharacterBatch.Draw(Cameras, cameraIndex);
        CharacterBatch.DrawInstances(count);
        CharacterBatch.ResetBuffers();
    }
}
