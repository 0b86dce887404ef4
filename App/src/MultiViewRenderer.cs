/*
 * Renders posed characters into one shared color and depth target, per pass and per camera, then
 * runs a GPU compute kernel and passes the caller's parameter array to that kernel's
 * AccumulateResults. SetFrame prepares each frame before drawing. It copies the context cameras,
 * renders every other character's depth into per-camera targets, rebuilds background-subtracted
 * foregrounds, and reapplies cameras, light and appearance. Draw skins the poses and loops over
 * passes, then cameras. It uses one instanced draw when no pose overrides appearance, and
 * otherwise one draw per pose. RenderPreview composes a single camera's view with background and
 * foreground crops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using cytaRia;
using evveTix.Optics;
using ColorWriteMaskFlags = SharpDX.Direct3D11.ColorWriteMaskFlags;
using DepthStencilClearFlags = SharpDX.Direct3D11.DepthStencilClearFlags;
using DepthStencilView = SharpDX.Direct3D11.DepthStencilView;
using RenderTargetView = SharpDX.Direct3D11.RenderTargetView;

public sealed class MultiViewRenderer : DeformerBase
{
    protected readonly GraphicsDevice Device;
    protected readonly CharacterRenderer Scene;
    protected readonly int Width;
    protected readonly int Height;
    protected readonly int CharacterCount;
    /// <summary>
    /// Instance stride per camera: the instances for camera c in pass p start at p * cameraCount *
    /// SliceCount + c * SliceCount.
    /// </summary>
    protected readonly int SliceCount;
    protected readonly Color ClearColor;
    protected readonly PixelFormat Format;
    protected readonly RenderTarget2D ColorTarget;
    protected readonly RenderTargetView[] ColorTargets;
    protected readonly DepthStencilBuffer DepthTarget;
    protected readonly DepthStencilView DepthView;
    protected GpuComputeKernel Calibrator;
    protected readonly string Label;
    /// <summary>
    /// When true, DrawPasses draws every camera with SliceCount instances each. When false, it
    /// draws only the selected camera, with poses.Length instances.
    /// </summary>
    public bool RenderPerCamera;
    protected readonly CameraTextureEffect[] ImageFilters;
    protected readonly Texture2DBase[] ForegroundTextures;
    protected readonly DepthStencilBuffer[] DepthTargets;
    protected readonly RenderTarget2D[] RenderTargets;
    /// <summary>
    /// Holds one entry per camera: either that camera's other-characters render target or
    /// BlankTexture. PrepareCameraTargets fills it and SetupCamera binds it.
    /// </summary>
    protected readonly Texture2DBase[] OutputTextures;
    protected readonly Texture2D BlankTexture;
    /// <summary>
    /// Its length sets the number of passes in DrawPasses. blendStates is indexed by the same pass
    /// number.
    /// </summary>
    private readonly ColorWriteMaskFlags[] colorWriteMasks;
    private readonly BlendState[] blendStates;
    protected readonly float[] Samples;
    protected readonly float[] Weights;
    protected readonly TextureBlendEffect Composer;
    protected readonly TexturePostProcessor ForegroundProcessor;
    protected readonly TexturePostProcessor BackgroundProcessor;
    protected readonly TexturePostProcessor[] FinalFilters;
    protected readonly List<Camera> Cameras;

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
        return Scene.SkinningFilter.AbsPoseBatch;
    }

    public RenderTarget2D GetOutputTarget()
    {
        return null;
    }

    /// <summary>
    /// Of the arrays, only ImageFilters is null-checked. Blend states go through SafeDispose, the
    /// chained items are disposed one by one, and base cleanup runs last.
    /// </summary>
    protected override void ReleaseResources()
    {
        ColorTarget.Dispose();
        DepthTarget.Dispose();
        DepthView.Dispose();
        BlankTexture.Dispose();
        Composer.Dispose();
        ForegroundProcessor.Dispose();
        BackgroundProcessor.Dispose();
        Scene.Dispose();
        Calibrator.Dispose();
        foreach (BlendState state in blendStates)
        {
            DisposableHelper.SafeDispose(state);
        }

        // Builds a lazy chain that is disposed in this order: final filters, then image filters,
        // render targets and depth targets.
        IEnumerable<IDisposable> disposables = FinalFilters.Cast<IDisposable>();
        if (ImageFilters != null)
        {
            disposables = disposables.Concat(ImageFilters);
        }
        disposables = disposables.Concat(RenderTargets).Concat(DepthTargets);
        foreach (IDisposable item in disposables)
        {
            item.Dispose();
        }
        base.ReleaseResources();
    }

    /// <summary>
    /// Every slot gets a clone of the context's current character's T-pose. After skinning, color
    /// is cleared to ClearColor and depth to 1.
    /// </summary>
    private void ResetToTPose()
    {
        PoseStore[] poses = new PoseStore[CharacterCount];
        for (int i = 0; i < poses.Length; i++)
        {
            poses[i] = new PoseStore();
            poses[i].KeyPose1 = GetContext().GetCharacter().TPose.Clone();
        }
        Scene.SetLightPosition(GetContext().GetLight().Position);
        Scene.SetAmbientLevel(GetContext().GetLight().AmbientLightIntensity);
        Scene.ApplyAppearance(GetContext().GetAppearance());
        Scene.SetCameras(GetContext().GetCameras());
        Scene.UpdateSkinning(poses);
        Device.Clear((RenderTargetView)ColorTarget, (Color4)ClearColor);
        Device.Clear(DepthView, DepthStencilClearFlags.Depth, 1f, 0);
        Device.ResetTargets();
    }

    /// <summary>
    /// Draws first and only then hands the parameters to the compute kernel.
    /// </summary>
    public override void RenderFrame(PoseStore[] poses, double[] parameters)
    {
        Draw(poses);
        SetParameters(parameters);
    }

    private void CopyCameras()
    {
        for (int i = 0; i < Cameras.Count; i++)
        {
            // Copies into the existing Camera objects by index, so the context must hold at least
            // Cameras.Count cameras.
            GetContext().GetCameras()[i].CopyTo(Cameras[i]);
        }
    }

    public void Draw(PoseStore[] poses)
    {
        Draw(poses, null);
    }

    public void Draw(PoseStore[] poses, PoseSampler sampler)
    {
        Scene.UpdateSkinning(poses);
        DrawPasses(poses, sampler);
        Device.ResetTargets();
    }

    protected void DrawPasses(PoseStore[] poses, PoseSampler sampler)
    {
        // Decided once for all passes. This call also throws if any pose carries its own cameras.
        bool singlePass = CanUseSinglePass(poses);
        Device.Clear((RenderTargetView)ColorTarget, (Color4)ClearColor);
        Device.SetRenderTargets(DepthView, ColorTarget);
        ApplyDefaultStates();
        for (int pass = 0; pass < colorWriteMasks.Length; pass++)
        {
            // Depth is cleared for every pass but color only once, so the passes build up in
            // ColorTarget through each pass's blend state.
            Device.Clear(DepthView, DepthStencilClearFlags.Depth, 1f, 0);
            Device.SetBlendState(blendStates[pass]);
            if (RenderPerCamera)
            {
                for (int camera = 0; camera < Cameras.Count; camera++)
                {
                    SetupCamera(camera);
                    if (singlePass)
                    {
                        DrawAllPoses(camera, pass, poses, SliceCount);
                    }
                    else
                    {
                        DrawEachPose(camera, pass, poses, SliceCount);
                    }
                }
            }
            else
            {
                int selected = GetContext().GetSelectedCameraIndex();
                SetupCamera(selected);
                if (singlePass)
                {
                    // With per-camera rendering off, the instance count is the number of poses
                    // rather than SliceCount.
                    DrawAllPoses(selected, pass, poses, poses.Length);
                }
                else
                {
                    DrawEachPose(selected, pass, poses, poses.Length);
                }
            }
        }
        // Shader stages and targets are released before the compute passes run. The result of
        // GetLayerTargetC is discarded.
        Device.ResetShaderStages();
        Scene.SkinningFilter.AbsPoseBatch.GetLayerTargetC();
        Device.ResetTargets();
        Calibrator.RunComputePasses();
    }

    /// <summary>
    /// Reads mip level 0 of the given array slice as half-precision RGBA.
    /// </summary>
    public Half4[] ReadColorData(int arraySlice)
    {
        return ColorTarget.GetData<Half4>(arraySlice, 0);
    }

    /// <summary>
    /// Returns false when any pose overrides Appearance. The loop does not stop early, so every
    /// pose is checked, and any pose with its own Cameras throws NotSupportedException.
    /// </summary>
    protected static bool CanUseSinglePass(PoseStore[] poses)
    {
        bool result = true;
        for (int i = 0; i < poses.Length; i++)
        {
            if (poses[i].Appearance != null || poses[i].Cameras != null)
            {
                result = false;
            }
            if (poses[i].Cameras != null)
            {
                throw new NotSupportedException();
            }
        }
        return result;
    }

    protected void ApplyDefaultStates()
    {
        Device.SetDepthStencilState(Device.DepthStencilStates.Default, 0);
        Device.SetRasterizerState(Device.RasterizerStates.CullFront);
    }

    protected Texture2DBase GetForegroundTexture(int index)
    {
        Texture2DBase texture = null;
        if (GetContext().Foreground != null)
        {
            // With background subtraction on, this uses the filtered copy built by UpdateTextures;
            // otherwise it uses the raw context foreground. The result is null when the context
            // has no foregrounds.
            texture = GetContext().UseBackgroundSubtraction() ? ForegroundTextures[index] : GetContext().Foreground[index];
        }
        return texture;
    }

    protected Texture2D GetBackgroundTexture(int index)
    {
        Texture2D texture = null;
        if (GetContext().Background != null)
        {
            // The cast throws if the stored background is not a Texture2D.
            texture = (Texture2D)GetContext().Background[index];
        }
        return texture;
    }

    protected void SetupCamera(int index)
    {
        Scene.Background = GetBackgroundTexture(index);
        Scene.Foreground = GetForegroundTexture(index);
        Scene.SetOtherCharactersTexture(OutputTextures[index]);
    }

    public void SetParameters(double[] values)
    {
        Calibrator.AccumulateResults(values);
    }

    /// <summary>
    /// Order matters: cameras are copied first, then other characters' depth targets, then filtered
    /// foregrounds, then cameras and lighting for the selected character.
    /// </summary>
    public override void SetFrame(int frame)
    {
        base.SetFrame(frame);
        CopyCameras();
        PrepareCameraTargets();
        UpdateTextures();
        UpdateScene();
    }

    protected void UpdateScene()
    {
        CopyCameras();
        Scene.SetCameras(Cameras);
        Scene.SetLightPosition(GetContext().GetLight().Position);
        Scene.SetAmbientLevel(GetContext().GetLight().AmbientLightIntensity);
        Scene.ApplyAppearance(GetContext().GetAppearance());
    }

    protected void UpdateTextures()
    {
        // Foregrounds are rebuilt only when subtraction is on and both image sets exist; otherwise
        // ForegroundTextures keeps its earlier entries. ImageFilters and Cameras are indexed up to
        // the foreground count.
        if (GetContext().UseBackgroundSubtraction() && GetContext().Background != null && GetContext().Foreground != null)
        {
            for (int i = 0; i < GetContext().Foreground.Length; i++)
            {
                ForegroundTextures[i] = ImageFilters[i].RenderWithCamera(GetContext().Foreground[i], (Texture2D)GetContext().Background[i], Cameras[i]);
            }
        }
    }

    protected void PrepareCameraTargets()
    {
        // With a single character, every camera gets BlankTexture instead of a depth render.
        if (GetContext().GetCharacters().Length > 1)
        {
            Scene.SetCameras(Cameras);
            Scene.SetLightPosition(GetContext().GetLight().Position);
            Scene.SetAmbientLevel(GetContext().GetLight().AmbientLightIntensity);
            PoseStore[] single = new PoseStore[1];
            single[0] = new PoseStore();
            for (int i = 0; i < Cameras.Count; i++)
            {
                // Entries stay null until every other character has been drawn.
                OutputTextures[i] = null;
                Device.SetRenderTargets(DepthTargets[i], RenderTargets[i]);
                // Every channel is cleared to 100 and depth to 1, so pixels that no other
                // character covers keep that value.
                Device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Vector4(100f, 100f, 100f, 100f), 1f, 0);
            }
            for (int character = 0; character < GetContext().GetCharacters().Length; character++)
            {
                // The selected character is skipped, so only the others land in these targets.
                if (character != GetContext().SelectedCharacterIndex)
                {
                    Scene.ApplyAppearance(GetContext().GetPoseStores()[character].Appearance);
                    single[0].KeyPose1 = GetContext().GetPoseStores()[character].KeyPose1;
                    Scene.UpdateSkinning(single);
                    Scene.SetSimpleZMode(true);
                    for (int i = 0; i < Cameras.Count; i++)
                    {
                        Device.SetRenderTargets(DepthTargets[i], RenderTargets[i]);
                        Device.SetDepthStencilState(Device.DepthStencilStates.Default, 0);
                        Device.SetRasterizerState(Device.RasterizerStates.CullFront);
                        Device.SetBlendState(Device.BlendStates.Opaque);
                        Camera camera = Cameras[i];
                        Scene.DrawSingle(camera.View, camera.Projection, camera.Position, camera.Direction);
                        // Only one pose was skinned, so exactly one instance is drawn from slot 0.
                        Scene.DrawInstanced(0, 1);
                        Scene.ResetBuffers();
                    }
                }
            }
            Device.ResetShaderStages();
            Device.ResetTargets();
            // Simple Z mode is switched off again before the normal drawing of the selected
            // character.
            Scene.SetSimpleZMode(false);
            for (int i = 0; i < Cameras.Count; i++)
            {
                OutputTextures[i] = RenderTargets[i];
            }
        }
        else
        {
            for (int i = 0; i < Cameras.Count; i++)
            {
                OutputTextures[i] = BlankTexture;
            }
        }
    }

    public override Texture2DBase RenderPreview()
    {
        // Rebuilds the filtered foregrounds first, then renders the selected camera only.
        UpdateTextures();
        return RenderCameraView(GetContext().GetSelectedCameraIndex());
    }

    private Texture2DBase RenderCameraView(int index)
    {
        PoseStore[] poses = new PoseStore[1];
        poses[0] = new PoseStore();
        // Uses a clone of the current character's live pose, not its T-pose.
        poses[0].KeyPose1 = GetContext().GetCharacter().CurrentPose.Clone();
        Texture2DBase color = RenderColorPass(index, poses, 1);
        FloatRectangle fullFrame = new FloatRectangle(0f, 0f, (float)Width, (float)Height);
        FloatRectangle bounds = ComputeSpineBounds.ComputeSpineBox(GetContext().GetCharacter(), poses[0].KeyPose1, GetContext().GetCameras()[index]);
        Texture2DBase background = null;
        Texture2DBase foreground = null;
        if (GetContext().Background != null)
        {
            background = BackgroundProcessor.DrawInBounds((Texture2D)GetContext().Background[index], fullFrame, bounds);
        }
        if (GetContext().Foreground != null)
        {
            foreground = ForegroundProcessor.DrawInBounds(GetContext().UseBackgroundSubtraction() ? ForegroundTextures[index] : GetContext().Foreground[index], fullFrame, bounds);
        }
        // Without a background, the color pass is used for both inputs, and it replaces any
        // foreground built above.
        if (background == null)
        {
            background = color;
            foreground = color;
        }
        // Sets the first instance slot of this camera, index * SliceCount. For example, camera 2
        // with SliceCount 4 gives 8.
        Composer.GetEffect().Parameters[ResourceStrings4.GetString(-194613197)].SetValue((float)(index * SliceCount));
        Texture2DBase composed = Composer.RenderBounded(color, background, foreground, fullFrame, fullFrame);
        // The final filter draws the camera's foreground first and then the composed image in the
        // scaled bounds.
        FinalFilters[index].Draw(GetForegroundTexture(index));
        // Every component of the bounds is multiplied by 4. For example, X 10 and Width 20 become
        // 40 and 80.
        FloatRectangle scaled = new FloatRectangle(bounds.X * 4f, bounds.Y * 4f, bounds.Width * 4f, bounds.Height * 4f);
        Texture2DBase result = FinalFilters[index].DrawInBounds(composed, scaled, fullFrame);
        Device.ResetTargets();
        return result;
    }

    /// <summary>
    /// Draws only pass 0 for a single camera, after clearing color and depth, and returns
    /// ColorTarget itself.
    /// </summary>
    protected Texture2DBase RenderColorPass(int index, PoseStore[] poses, int count)
    {
        SetupCamera(index);
        UpdateScene();
        Scene.UpdateSkinning(poses);
        Device.Clear((RenderTargetView)ColorTarget, (Color4)ClearColor);
        Device.Clear(DepthView, DepthStencilClearFlags.Depth, 1f, 0);
        ApplyDefaultStates();
        Device.SetRenderTargets(DepthView, ColorTarget);
        Device.SetBlendState(blendStates[0]);
        if (CanUseSinglePass(poses))
        {
            DrawAllPoses(index, 0, poses, count);
        }
        else
        {
            DrawEachPose(index, 0, poses, count);
        }
        Device.ResetTargets();
        Device.ResetShaderStages();
        return ColorTarget;
    }

    private void DrawAllPoses(int camera, int pass, PoseStore[] poses, int count)
    {
        Scene.DrawCameras(Cameras, pass);
        // For example, pass 1 with 3 context cameras, SliceCount 4 and camera 2 gives 1*3*4 + 2*4
        // = 20.
        int start = pass * GetContext().GetCameras().Count * SliceCount + camera * SliceCount;
        // For example, 10 poses with SliceCount 4 at pass 2 leaves 10 - 8 = 2 instances. Nothing
        // is drawn when the result is zero or negative.
        int instances = Math.Min(count, poses.Length - pass * SliceCount);
        if (instances > 0)
        {
            Scene.DrawInstanced(start, instances);
            Scene.ResetBuffers();
        }
    }

    private void DrawEachPose(int camera, int pass, PoseStore[] poses, int count)
    {
        int start = pass * Cameras.Count * SliceCount + camera * SliceCount;
        for (int i = 0; i < count; i++)
        {
            // Poses are taken at a stride of 4 whatever SliceCount is, so pass 1 takes poses 1, 5,
            // 9 and so on.
            int poseIndex = i * 4 + pass;
            if (poseIndex < poses.Length)
            {
                if (poses[poseIndex].Cameras != null)
                {
                    // Per-pose cameras overwrite the shared Cameras entry, and the change remains
                    // after this call.
                    poses[poseIndex].Cameras[camera].CopyTo(Cameras[camera]);
                }
                if (poses[poseIndex].Appearance != null)
                {
                    Scene.ApplyAppearance(poses[poseIndex].Appearance);
                }
                // Targets, states and blend are bound again before every single-instance draw.
                Device.SetRenderTargets(DepthView, ColorTarget);
                ApplyDefaultStates();
                Device.SetBlendState(blendStates[pass]);
                Scene.DrawCameras(Cameras, pass);
                Scene.DrawInstanced(start + i, 1);
                Scene.ResetBuffers();
            }
        }
    }

    public Texture2DBase GetColorOutput()
    {
        return ColorTarget;
    }
}
