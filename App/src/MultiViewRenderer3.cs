public abstract partial class MultiViewRenderer3 : DeformerBase
{
	/// <summary>
	/// Graphics device taken from the content manager; every render target, depth buffer and
	/// texture the constructor creates lives on it.
	/// </summary>
	protected readonly SharpDX.Toolkit.Graphics.GraphicsDevice Device;

	protected readonly CharacterRenderer2 Pipeline;

	/// <summary>
	/// A quarter of the tile size by integer division (size 250 gives 62); only the accumulation
	/// effect receives these quarter sizes.
	/// </summary>
	protected readonly System.Int32 QuarterWidth;

	protected readonly System.Int32 QuarterHeight;

	/// <summary>
	/// Width and Height both come from the single size argument, so each tile is square.
	/// </summary>
	protected readonly System.Int32 Width;

	protected readonly System.Int32 Height;

	protected readonly System.Int32 CharacterCount;

	protected readonly SharpDX.Color ClearColor;

	protected readonly SharpDX.Toolkit.Graphics.PixelFormat Format;

	protected readonly SharpDX.Toolkit.Graphics.PixelFormat FilterFormat;

	/// <summary>
	/// Tile atlas of TilesX by TilesY tiles, each Width by Height, used as the main render target
	/// by SetupRenderState and returned by RenderRandomPoses.
	/// </summary>
	protected readonly SharpDX.Toolkit.Graphics.RenderTarget2D ColorTarget;

	protected readonly SharpDX.Toolkit.Graphics.DepthStencilBuffer DepthBuffer;

	protected readonly SeparableBlurEffect AccumulationEffect;

	/// <summary>
	/// Read from the accumulation effect only when Format is Rgba8Unorm; for other formats it stays
	/// 0 and ClearColor is black.
	/// </summary>
	protected readonly System.Single ClearIntensity;

	/// <summary>
	/// Compositors and ForegroundTextures are allocated only when the session is a depth video, and
	/// stay null otherwise.
	/// </summary>
	protected readonly CameraTextureEffect[] Compositors;

	protected readonly SharpDX.Toolkit.Graphics.Texture2DBase[] ForegroundTextures;

	/// <summary>
	/// Per-camera R32Float targets and depth buffers, sized to each camera's resolution, into which
	/// UpdateViews draws the non-selected characters.
	/// </summary>
	protected readonly SharpDX.Toolkit.Graphics.DepthStencilBuffer[] DepthBuffers;

	protected readonly SharpDX.Toolkit.Graphics.RenderTarget2D[] ColorTargets;

	/// <summary>
	/// Per camera, either BlankTexture (one character or fewer) or the matching ColorTargets entry
	/// once UpdateViews finishes; null until the first UpdateViews.
	/// </summary>
	protected readonly SharpDX.Toolkit.Graphics.Texture2DBase[] OutputTextures;

	/// <summary>
	/// A 1x1 R32Float texture holding 100, the same value the per-camera targets are cleared to, so
	/// binding it reads like an empty cleared target.
	/// </summary>
	protected readonly SharpDX.Toolkit.Graphics.Texture2D BlankTexture;

	protected readonly System.Single[] CameraWeights;

	protected readonly CameraSkinEffect Sampler;

	protected BoneWeightFilter Rig;

	/// <summary>
	/// One float per character; AccumulateScores copies the rig target into it before adding the
	/// values to the caller's scores.
	/// </summary>
	protected readonly System.Single[] ReadBuffer;

	protected readonly TextureBlendEffect Effect;

	protected readonly TexturePostProcessor ForegroundFilter;

	protected readonly TexturePostProcessor BackgroundFilter;

	/// <summary>
	/// One filter per session camera, sized at four times that camera's resolution to match the
	/// spine box scaled by 4 in RenderCameraPreview.
	/// </summary>
	protected readonly TexturePostProcessor[] ViewFilters;

	/// <summary>
	/// One rectangle per character, each set by the constructor to cover the whole atlas.
	/// </summary>
	protected readonly SharpDX.Rectangle[] ViewBounds;

	/// <summary>
	/// Clones of the session cameras; SyncCameras copies session state into these same instances
	/// instead of replacing them.
	/// </summary>
	protected readonly System.Collections.Generic.List<evveTix.Optics.Camera> Cameras;

	/// <summary>
	/// The abstract hooks ChooseFormat, ComputeTilesX and ComputeTilesY are called from the base
	/// constructor, so their overrides run before any derived constructor body and must not rely on
	/// derived fields.
	/// </summary>
	protected abstract SharpDX.Toolkit.Graphics.PixelFormat ChooseFormat(System.Int32 cameraCount);

	protected abstract System.Int32 ComputeTilesX(System.Int32 characterCount);

	protected abstract System.Int32 ComputeTilesY(System.Int32 characterCount);

	protected abstract void DrawPoses(PoseStore[] poses, PoseSampler sampler);

	protected abstract SharpDX.Vector4 GetBlendMask();

	protected abstract SharpDX.Toolkit.Graphics.Texture2DBase RenderView(System.Int32 cameraIndex, PoseStore[] poses, System.Int32 start, System.Int32 count);

	protected abstract System.Single ComputeWeight(SharpDX.Vector4 value, System.Int32 cameraIndex);

	protected abstract System.Single ComputeWeight(SharpDX.Vector2 value, System.Int32 cameraIndex);

	/// <summary>
	/// The field initializers of 1 for TilesX and TilesY are overwritten in the constructor by the
	/// clamped tile counts.
	/// </summary>
	public readonly System.Int32 TilesX = 1;

	public readonly System.Int32 TilesY = 1;

	/// <summary>
	/// Asset name shared by the accumulation effect and the blend effect.
	/// </summary>
	protected readonly System.String AssetName = ResourceStrings4.GetString(-194612972);

	/// <summary>
	/// Rows of a 4x4 identity matrix.
	/// </summary>
	protected readonly SharpDX.Vector4[] Identity =
	[
		new SharpDX.Vector4(1f, 0f, 0f, 0f),
		new SharpDX.Vector4(0f, 1f, 0f, 0f),
		new SharpDX.Vector4(0f, 0f, 1f, 0f),
		new SharpDX.Vector4(0f, 0f, 0f, 1f)
	];

	/// <summary>
	/// Builds the atlas and the per-camera resources, configures the pipeline and sampler, then
	/// uploads T-poses; the steps depend on TilesX, TilesY and Format being settled first.
	/// </summary>
	protected MultiViewRenderer3(SessionSnapshot session, SharpDX.Toolkit.Content.ContentManager content, System.Int32 size, System.Boolean option, System.Int32 characterCount, System.String[] effectNames) : base(session)
	{
		Device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
		var height = size;
		QuarterWidth = size / 4;
		QuarterHeight = height / 4;
		Width = size;
		Height = height;
		CharacterCount = characterCount;
		TilesX = ComputeTilesX(characterCount);
		TilesY = ComputeTilesY(characterCount);
		// Limits the atlas to 4096 texels per side by halving the requested count; for size 512
		// the limit is 8, and a request of 20 becomes 10 and then 5.
		var maxTilesX = 4096 / size;
		while (TilesX > maxTilesX)
		{
			TilesX /= 2;
		}
		var maxTilesY = 4096 / height;
		while (TilesY > maxTilesY)
		{
			TilesY /= 2;
		}
		// When this global flag is set, the atlas holds a single tile regardless of the clamped
		// counts.
		if (GlobalFlags.IsEnabled)
		{
			TilesX = 1;
			TilesY = 1;
		}
		Format = ChooseFormat(GetSession().GetCameras().Count);
		FilterFormat = PixelFormats2.Rgba32Float;
		// The atlas is Width times TilesX by Height times TilesY, so every tile has the same size.
		ColorTarget = GraphicsExtensions.CreateRenderTarget(Device, Width * TilesX, Height * TilesY, Format, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource | SharpDX.Toolkit.Graphics.TextureFlags.RenderTarget, 1);
		DepthBuffer = GraphicsExtensions.CreateDepthStencilBuffer(Device, ColorTarget.Width, ColorTarget.Height, SharpDX.Toolkit.Graphics.DepthFormat.Depth16, false, 1);
		// Clears the new atlas once with opaque blending and then unbinds it; depth testing is
		// left off afterwards.
		Device.SetRenderTargets(DepthBuffer, ColorTarget);
		Device.SetDepthStencilState(Device.DepthStencilStates.Default);
		Device.SetBlendState(Device.BlendStates.Opaque);
		Device.Clear((SharpDX.Color4)ClearColor);
		Device.ResetTargets();
		Device.SetDepthStencilState(Device.DepthStencilStates.None);
		// The final argument is true for every format other than Rgba8Unorm.
		AccumulationEffect = new SeparableBlurEffect(content, AssetName, FilterFormat, QuarterWidth, QuarterHeight, TilesX, TilesY, Format != PixelFormats2.Rgba8Unorm);
		Effect = new TextureBlendEffect(content, AssetName, Width, Height);
		// Gives the blend shader the atlas layout so it can address the tiles.
		Effect.GetEffect().Parameters[ResourceStrings4.GetString(-194527157)].SetValue(TilesX);
		Effect.GetEffect().Parameters[ResourceStrings4.GetString(-194527143)].SetValue(TilesY);
		// Technique choice: depth video wins first, then the 8-bit format, and every other format
		// uses the third technique.
		if (GetSession().GetIsDepthVideo())
		{
			Effect.GetEffect().CurrentTechnique = Effect.GetEffect().Techniques[ResourceStrings4.GetString(-194612934)];
		}
		else if (Format == PixelFormats2.Rgba8Unorm)
		{
			Effect.GetEffect().CurrentTechnique = Effect.GetEffect().Techniques[ResourceStrings4.GetString(-194612923)];
		}
		else
		{
			Effect.GetEffect().CurrentTechnique = Effect.GetEffect().Techniques[ResourceStrings4.GetString(-194612886)];
		}
		ViewFilters = new TexturePostProcessor[GetSession().GetCameras().Count];
		for (var cameraIndex = 0; cameraIndex < GetSession().GetCameras().Count; cameraIndex++)
		{
			ViewFilters[cameraIndex] = new TexturePostProcessor(content, ResourceStrings4.GetString(-194525461), PixelFormats2.Rgba8Unorm, GetSession().GetCameras()[cameraIndex].ResolutionWidth * 4, GetSession().GetCameras()[cameraIndex].ResolutionHeight * 4);
		}
		ForegroundFilter = new TexturePostProcessor(content, ResourceStrings4.GetString(-194525461), PixelFormats2.Rgba32Float, Width, Height);
		BackgroundFilter = new TexturePostProcessor(content, ResourceStrings4.GetString(-194525461), PixelFormats2.Rgba32Float, Width, Height);
		// ReadBuffer has CharacterCount entries, which bounds how many scores AccumulateScores can
		// fill.
		ReadBuffer = new System.Single[characterCount];
		Pipeline = new CharacterRenderer2(GetSession().GetSelectedCharacter(), TilesX, TilesY, content, characterCount, effectNames);
		// The pipeline is configured once here: XOR blending on, depth-only output for depth
		// video, and full precision whenever the format is not 8-bit.
		Pipeline.SetXorBlend(true);
		Pipeline.SetDepthOnly(GetSession().GetIsDepthVideo());
		Pipeline.SetFullPrecision(Format != PixelFormats2.Rgba8Unorm);
		Sampler = new CameraSkinEffect(content, characterCount, GetSession().GetSelectedCharacter(), GetSession().GetCameras());
		ViewBounds = new SharpDX.Rectangle[characterCount];
		for (var boundsIndex = 0; boundsIndex < ViewBounds.Length; boundsIndex++)
		{
			ViewBounds[boundsIndex] = new SharpDX.Rectangle(0, 0, ColorTarget.Width, ColorTarget.Height);
		}
		Cameras = [];
		for (var cameraIndex = 0; cameraIndex < GetSession().GetCameras().Count; cameraIndex++)
		{
			var camera = GetSession().GetCameras()[cameraIndex].Clone();
			Cameras.Add(camera);
		}
		// With the 8-bit format, the clear color is a grey taken from the accumulation effect
		// parameter, with that intensity in all four channels.
		if (Format == PixelFormats2.Rgba8Unorm)
		{
			ClearIntensity = AccumulationEffect.GetEffect().Parameters[ResourceStrings4.GetString(-194612879)].GetValue<System.Single>();
			ClearColor = new SharpDX.Color(new SharpDX.Vector4(ClearIntensity));
		}
		else
		{
			ClearColor = new SharpDX.Color(0);
		}
		CameraWeights = new System.Single[GetSession().GetCameras().Count];
		if (GetSession().GetIsDepthVideo())
		{
			Compositors = new CameraTextureEffect[Cameras.Count];
			ForegroundTextures = new SharpDX.Toolkit.Graphics.Texture2DBase[Cameras.Count];
			for (var cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
			{
				Compositors[cameraIndex] = new CameraTextureEffect(content, PixelFormats2.R32Float, Cameras[cameraIndex].ResolutionWidth, Cameras[cameraIndex].ResolutionHeight, 1d);
			}
		}
		ColorTargets = new SharpDX.Toolkit.Graphics.RenderTarget2D[Cameras.Count];
		DepthBuffers = new SharpDX.Toolkit.Graphics.DepthStencilBuffer[Cameras.Count];
		OutputTextures = new SharpDX.Toolkit.Graphics.Texture2DBase[Cameras.Count];
		// The value 100 matches the clear value used for the per-camera targets below.
		var blankData = new System.Single[] { 100f };
		BlankTexture = GraphicsExtensions.CreateTextureFromData(Device, 1, 1, PixelFormats2.R32Float, blankData, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
		for (var cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
		{
			ColorTargets[cameraIndex] = GraphicsExtensions.CreateRenderTarget(Device, Cameras[cameraIndex].ResolutionWidth, Cameras[cameraIndex].ResolutionHeight, PixelFormats2.R32Float, SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource | SharpDX.Toolkit.Graphics.TextureFlags.RenderTarget, 1);
			DepthBuffers[cameraIndex] = GraphicsExtensions.CreateDepthStencilBuffer(Device, Cameras[cameraIndex].ResolutionWidth, Cameras[cameraIndex].ResolutionHeight, SharpDX.Toolkit.Graphics.DepthFormat.Depth16, true, 1);
			OutputTextures[cameraIndex] = null;
			// Each per-camera target is cleared to 100 with depth 1, so it starts out as having
			// nothing drawn.
			Device.SetRenderTargets(DepthBuffers[cameraIndex], ColorTargets[cameraIndex]);
			Device.Viewport = new SharpDX.ViewportF
			{
				X = 0f,
				Y = 0f,
				Width = ColorTargets[cameraIndex].Width,
				Height = ColorTargets[cameraIndex].Height,
				MinDepth = 0f,
				MaxDepth = 1f
			};
			Device.Clear(SharpDX.Toolkit.Graphics.ClearOptions.Target | SharpDX.Toolkit.Graphics.ClearOptions.DepthBuffer, new SharpDX.Vector4(100f, 100f, 100f, 100f), 1f, 0);
		}
		// Runs last because it uses Pipeline and Sampler, which must already exist.
		InitializePoses();
	}

	public System.Int32 GetWidth() => Width;

	public System.Int32 GetHeight() => Height;

	/// <summary>
	/// Rig is not assigned in the constructor, so these accessors need it set before they are
	/// called.
	/// </summary>
	public System.Boolean IsRigEnabled() => Rig.uniformWeights;

	public void SetRigEnabled(System.Boolean enabled)
	{
		Rig.uniformWeights = enabled;
	}

	public SkinningRenderer GetOutput() => Pipeline.GetAbsPoseBatch();

	public SharpDX.Toolkit.Graphics.RenderTarget2D GetRigTarget() => Rig.GetTarget();

	/// <summary>
	/// The arrays are passed as object[] through array covariance; Compositors and
	/// ForegroundTextures are null unless the session is a depth video.
	/// </summary>
	protected override void Dispose()
	{
		cytaRia.DisposableHelper.SafeDispose(AccumulationEffect, Effect, ForegroundFilter, BackgroundFilter, Pipeline, Sampler, Rig, ColorTarget, DepthBuffer, BlankTexture);
		System.Object[] disposables = ViewFilters;
		cytaRia.DisposableHelper.SafeDispose(disposables);
		disposables = ForegroundTextures;
		cytaRia.DisposableHelper.SafeDispose(disposables);
		disposables = Compositors;
		cytaRia.DisposableHelper.SafeDispose(disposables);
		disposables = DepthBuffers;
		cytaRia.DisposableHelper.SafeDispose(disposables);
		disposables = OutputTextures;
		cytaRia.DisposableHelper.SafeDispose(disposables);
		disposables = ColorTargets;
		cytaRia.DisposableHelper.SafeDispose(disposables);
		base.Dispose();
	}

	/// <summary>
	/// Fills every character slot with a clone of the selected character's T-pose, so the pipeline
	/// and sampler hold valid poses and lighting before the first frame.
	/// </summary>
	private void InitializePoses()
	{
		var poses = new PoseStore[CharacterCount];
		for (var poseIndex = 0; poseIndex < poses.Length; poseIndex++)
		{
			poses[poseIndex] = new PoseStore();
			poses[poseIndex].KeyPose1 = GetSession().GetSelectedCharacter().TPose.Clone();
		}
		Pipeline.SetLightPosition(GetSession().GetLight().Position);
		Pipeline.SetAmbientLight(GetSession().GetLight().AmbientLightIntensity);
		Pipeline.ApplyAppearance(GetSession().GetSelectedAppearance());
		Pipeline.ApplyPoseTransform(poses);
		Sampler.UpdateCameras(GetSession().GetCameras());
		UploadPoses(poses);
	}

	/// <summary>
	/// Renders the batch first, because AccumulateScores reads back the rig target that the render
	/// fills.
	/// </summary>
	public override void RenderWithScores(PoseStore[] poses, System.Double[] scores)
	{
		RenderPoses(poses);
		AccumulateScores(scores);
	}

	/// <summary>
	/// Copies by index into the existing clones, which relies on the session camera count matching
	/// Cameras.Count.
	/// </summary>
	private void SyncCameras()
	{
		for (var cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
		{
			GetSession().GetCameras()[cameraIndex].CopyTo(Cameras[cameraIndex]);
		}
	}

	/// <summary>
	/// The sampler takes the pipeline's layer target and the pose count and returns a shift
	/// texture, which is then handed back to the pipeline.
	/// </summary>
	protected void UploadPoses(PoseStore[] poses)
	{
		var layerTarget = Pipeline.GetAbsPoseBatch().GetLayerTargetC();
		var shiftTexture = Sampler.SetTexture(layerTarget, poses.Length);
		Pipeline.SetUVShiftTexture(shiftTexture);
	}

	protected void ReuploadPoses(PoseStore[] poses)
	{
		UploadPoses(poses);
	}

	public void RenderPoses(PoseStore[] poses)
	{
		RenderPoses(poses, default);
	}

	/// <summary>
	/// Pose transforms are applied before the derived DrawPoses runs, and the targets are unbound
	/// afterwards so the results can be sampled.
	/// </summary>
	public void RenderPoses(PoseStore[] poses, PoseSampler sampler)
	{
		Pipeline.ApplyPoseTransform(poses);
		DrawPoses(poses, sampler);
		Device.ResetTargets();
	}

	/// <summary>
	/// Checks every pose and returns true for an empty array.
	/// </summary>
	protected static System.Boolean ValidatePoses(PoseStore[] poses)
	{
		var valid = true;
		for (var poseIndex = 0; poseIndex < poses.Length; poseIndex++)
		{
			if (poses[poseIndex].Appearance != default || poses[poseIndex].Cameras != default)
			{
				valid = false;
			}
			if (poses[poseIndex].Cameras != default)
			{
				throw new System.NotImplementedException();
			}
		}
		return valid;
	}

	/// <summary>
	/// Binds the atlas and its depth buffer, with depth testing, front-face culling and opaque
	/// blending.
	/// </summary>
	protected void SetupRenderState()
	{
		Device.SetRenderTargets(DepthBuffer, ColorTarget);
		Device.SetDepthStencilState(Device.DepthStencilStates.Default, 0);
		Device.SetRasterizerState(Device.RasterizerStates.CullFront);
		Device.SetBlendState(Device.BlendStates.Opaque);
	}

	/// <summary>
	/// Returns null when the session has no foreground; for depth video it returns the composite
	/// built by UpdateForeground, which must already have run.
	/// </summary>
	protected SharpDX.Toolkit.Graphics.Texture2DBase GetForeground(System.Int32 cameraIndex)
	{
		SharpDX.Toolkit.Graphics.Texture2DBase foreground = default;
		if (GetSession().Foreground != default)
		{
			foreground = GetSession().GetIsDepthVideo() ? ForegroundTextures[cameraIndex] : GetSession().Foreground[cameraIndex];
		}
		return foreground;
	}

	/// <summary>
	/// Background entries are cast to Texture2D, so they must be of that type.
	/// </summary>
	protected SharpDX.Toolkit.Graphics.Texture2D GetBackground(System.Int32 cameraIndex)
	{
		SharpDX.Toolkit.Graphics.Texture2D background = default;
		if (GetSession().Background != default)
		{
			background = (SharpDX.Toolkit.Graphics.Texture2D)GetSession().Background[cameraIndex];
		}
		return background;
	}

	/// <summary>
	/// Sets the selected camera's background, foreground and other-characters depth texture, the
	/// last coming from UpdateViews, on the pipeline.
	/// </summary>
	protected void BindLayers(System.Int32 cameraIndex)
	{
		Pipeline.Background = GetBackground(cameraIndex);
		Pipeline.Foreground = GetForeground(cameraIndex);
		Pipeline.SetOtherCharactersTexture(OutputTextures[cameraIndex]);
	}

	/// <summary>
	/// Adds rather than assigns, so the caller's scores build up over calls; scores may not be
	/// longer than CharacterCount, the size of ReadBuffer.
	/// </summary>
	public void AccumulateScores(System.Double[] scores)
	{
		Rig.GetTarget().GetData(Rig.stagingTexture, ReadBuffer, 0, 0);
		for (var scoreIndex = 0; scoreIndex < scores.Length; scoreIndex++)
		{
			var score = ReadBuffer[scoreIndex];
			scores[scoreIndex] += score;
		}
	}

	public virtual void OnPrepare()
	{
	}

	public override void SetFrame(System.Int32 frame)
	{
		base.SetFrame(frame);
		// Order matters here. The cameras are synced first, then the other characters' depth is
		// rendered, then the depth-video foreground is composited, then the rig weights are
		// updated for the selected character.
		SyncCameras();
		UpdateViews();
		UpdateForeground();
		// UpdateRig syncs the cameras again before updating the sampler and rig weights, then
		// reapplies light and the selected appearance.
		UpdateRig();
	}

	protected void UpdateRig()
	{
		SyncCameras();
		Sampler.UpdateCameras(Cameras);
		Rig.UpdateWeights();
		Pipeline.SetLightPosition(GetSession().GetLight().Position);
		Pipeline.SetAmbientLight(GetSession().GetLight().AmbientLightIntensity);
		Pipeline.ApplyAppearance(GetSession().GetSelectedAppearance());
	}

	/// <summary>
	/// Runs only for depth video when both layers exist; the loop follows the Foreground length,
	/// indexing Compositors and Cameras with the same index.
	/// </summary>
	protected void UpdateForeground()
	{
		if (GetSession().GetIsDepthVideo() && GetSession().Background != default && GetSession().Foreground != default)
		{
			for (var cameraIndex = 0; cameraIndex < GetSession().Foreground.Length; cameraIndex++)
			{
				ForegroundTextures[cameraIndex] = Compositors[cameraIndex].RenderWithCamera(GetSession().Foreground[cameraIndex], (SharpDX.Toolkit.Graphics.Texture2D)GetSession().Background[cameraIndex], Cameras[cameraIndex]);
			}
		}
	}

	/// <summary>
	/// Builds a depth image per camera of every character except the selected one, so the selected
	/// character can be drawn against the others.
	/// </summary>
	protected void UpdateViews()
	{
		// With zero or one character there is nothing else to draw, so every camera gets the blank
		// texture.
		if (GetSession().GetCharacters().Length <= 1)
		{
			for (var cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
			{
				OutputTextures[cameraIndex] = BlankTexture;
			}
			return;
		}
		Sampler.UpdateCameras(Cameras);
		Pipeline.SetLightPosition(GetSession().GetLight().Position);
		Pipeline.SetAmbientLight(GetSession().GetLight().AmbientLightIntensity);
		var poses = new PoseStore[1];
		poses[0] = new PoseStore();
		// Clears every camera's target once, before any character is drawn.
		for (var cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
		{
			OutputTextures[cameraIndex] = default;
			Device.SetRenderTargets(DepthBuffers[cameraIndex], ColorTargets[cameraIndex]);
			Device.Viewport = new SharpDX.ViewportF
			{
				X = 0f,
				Y = 0f,
				Width = ColorTargets[cameraIndex].Width,
				Height = ColorTargets[cameraIndex].Height,
				MinDepth = 0f,
				MaxDepth = 1f
			};
			Device.Clear(SharpDX.Toolkit.Graphics.ClearOptions.Target | SharpDX.Toolkit.Graphics.ClearOptions.DepthBuffer, new SharpDX.Vector4(100f, 100f, 100f, 100f), 1f, 0);
		}
		// Targets are not cleared between characters, so the depth test keeps the nearest of all
		// the drawn characters in each camera.
		for (var characterIndex = 0; characterIndex < GetSession().GetCharacters().Length; characterIndex++)
		{
			if (characterIndex == GetSession().SelectedCharacterIndex)
			{
				continue;
			}
			Pipeline.ApplyAppearance(GetSession().GetCharacterFrames()[characterIndex].Appearance);
			poses[0].KeyPose1 = GetSession().GetCharacterFrames()[characterIndex].KeyPose1;
			Pipeline.ApplyPoseTransform(poses);
			Pipeline.SetSimpleDepth(true);
			for (var cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
			{
				Device.SetRenderTargets(DepthBuffers[cameraIndex], ColorTargets[cameraIndex]);
				Device.Viewport = new SharpDX.ViewportF
				{
					X = 0f,
					Y = 0f,
					Width = ColorTargets[cameraIndex].Width,
					Height = ColorTargets[cameraIndex].Height,
					MinDepth = 0f,
					MaxDepth = 1f
				};
				Device.SetDepthStencilState(Device.DepthStencilStates.Default);
				Device.SetRasterizerState(Device.RasterizerStates.CullFront);
				Device.SetBlendState(Device.BlendStates.Opaque);
				var camera = Cameras[cameraIndex];
				Pipeline.BeginFrame(camera.View, camera.Projection, camera.Position, camera.Direction, cameraIndex, Cameras.Count);
				Pipeline.DrawBatches(0, 1);
				Pipeline.EndFrame();
			}
		}
		Device.ResetTargets();
		Pipeline.SetSimpleDepth(false);
		// Only after all drawing are the targets exposed as OutputTextures.
		for (var cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
		{
			OutputTextures[cameraIndex] = ColorTargets[cameraIndex];
		}
	}

	/// <summary>
	/// Refreshes the depth-video foreground first so the preview uses the current frame.
	/// </summary>
	public override SharpDX.Toolkit.Graphics.Texture2DBase RenderPreview()
	{
		UpdateForeground();
		return RenderCameraPreview(GetSession().GetCurrentCameraIndex());
	}

	/// <summary>
	/// Renders the selected character's current pose for one camera, composites it with the cropped
	/// background and foreground, then crops the result by the spine box.
	/// </summary>
	private SharpDX.Toolkit.Graphics.Texture2DBase RenderCameraPreview(System.Int32 cameraIndex)
	{
		var poses = new PoseStore[1];
		poses[0] = new PoseStore();
		poses[0].KeyPose1 = GetSession().GetSelectedCharacter().CurrentPose.Clone();
		var rendered = RenderView(cameraIndex, poses, 0, 1);
		var bounds = new FloatRectangle(0f, 0f, Width, Height);
		// The spine box is in camera space and is used to crop the background and foreground
		// layers.
		var spineBox = ComputeSpineBounds.ComputeSpineBox(GetSession().GetSelectedCharacter(), poses[0].KeyPose1, GetSession().GetCameras()[cameraIndex]);
		SharpDX.Toolkit.Graphics.Texture2DBase background = default, foreground = default;
		if (GetSession().Background != default)
		{
			background = BackgroundFilter.DrawInBounds((SharpDX.Toolkit.Graphics.Texture2D)GetSession().Background[cameraIndex], bounds, spineBox);
		}
		if (GetSession().Foreground != default)
		{
			foreground = ForegroundFilter.DrawInBounds(GetSession().GetIsDepthVideo() ? ForegroundTextures[cameraIndex] : GetSession().Foreground[cameraIndex], bounds, spineBox);
		}
		// With no background, the rendered image stands in for both layers, replacing any
		// foreground filtered above.
		if (background == default)
		{
			background = rendered;
			foreground = rendered;
		}
		var mask = GetBlendMask();
		Effect.GetEffect().Parameters[ResourceStrings4.GetString(-194612850)].SetValue(mask);
		var blended = Effect.RenderBounded(rendered, background, foreground, bounds, bounds);
		ViewFilters[cameraIndex].Draw(GetForeground(cameraIndex));
		// The spine box is scaled by 4 because the view filter works at four times the camera
		// resolution.
		var scaledBox = new FloatRectangle(spineBox.X * 4f, spineBox.Y * 4f, spineBox.Width * 4f, spineBox.Height * 4f);
		var result = ViewFilters[cameraIndex].DrawInBounds(blended, scaledBox, bounds);
		Device.ResetTargets();
		return result;
	}

	/// <summary>
	/// Renders one randomized pose per tile and returns the atlas.
	/// </summary>
	public SharpDX.Toolkit.Graphics.Texture2DBase RenderRandomPoses()
	{
		var poses = new PoseStore[TilesY * TilesX];
		var random = new System.Random();
		for (var poseIndex = 0; poseIndex < poses.Length; poseIndex++)
		{
			poses[poseIndex] = new PoseStore();
			poses[poseIndex].KeyPose1 = GetSession().GetSelectedCharacter().CurrentPose.Clone();
			for (var boneIndex = 0; boneIndex < poses[poseIndex].KeyPose1.Rotations.Length; boneIndex++)
			{
				// Each bone gets a yaw, pitch and roll of up to 0.1 radians each, applied on top
				// of the T-pose rotation.
				var rotation = SharpDX.Quaternion.RotationYawPitchRoll(0.1f * (System.Single)random.NextDouble(), 0.1f * (System.Single)random.NextDouble(), 0.1f * (System.Single)random.NextDouble());
				poses[poseIndex].KeyPose1.Rotations[boneIndex] = rotation * GetSession().GetSelectedCharacter().TPose.Rotations[boneIndex];
				// The translation is reset inside the bone loop, so only the last bone's offset,
				// up to 2.5 in X and Y, remains.
				poses[poseIndex].KeyPose1.Translation = GetSession().GetSelectedCharacter().TPose.Translation;
				poses[poseIndex].KeyPose1.Translation.X += 5f * (-0.5f + (System.Single)random.NextDouble());
				poses[poseIndex].KeyPose1.Translation.Y += 5f * (-0.5f + (System.Single)random.NextDouble());
			}
		}
		RenderWithScores(poses);
		Device.ResetTargets();
		return ColorTarget;
	}

	public SharpDX.Toolkit.Graphics.Texture2DBase GetColorTarget() => ColorTarget;

	/// <summary>
	/// Renders the single pose into the first tile and scores only that Width by Height region,
	/// weighted by the rig weight for this camera.
	/// </summary>
	public System.Double ScorePose(System.Int32 cameraIndex, PoseStore pose)
	{
		var poses = new PoseStore[1];
		poses[0] = pose;
		var rendered = RenderView(cameraIndex, poses, 0, 1);
		var region = new SharpDX.Rectangle(0, 0, Width, Height);
		var score = ComputeScore(region, rendered, cameraIndex) * Rig.GetWeight(pose, cameraIndex);
		return score;
	}

	/// <summary>
	/// Sums each pose's score over all session cameras, at one render per pose per camera.
	/// </summary>
	public System.Double[] ScorePose(PoseStore[] poses)
	{
		var scores = new System.Double[poses.Length];
		for (var poseIndex = 0; poseIndex < scores.Length; poseIndex++)
		{
			for (var cameraIndex = 0; cameraIndex < GetSession().GetCameras().Count; cameraIndex++)
			{
				scores[poseIndex] += ScorePose(cameraIndex, poses[poseIndex]);
			}
		}
		return scores;
	}

	/// <summary>
	/// Scores as many poses per render as the atlas holds and adds each camera's weighted tile
	/// score into that pose's total.
	/// </summary>
	public System.Double[] ScoreAllPoses(PoseStore[] poses)
	{
		var scores = new System.Double[poses.Length];
		var tileCount = TilesX * TilesY;
		// For example, 10 poses with 2x2 tiles gives 4 tiles per pass and ceil(2.5) = 3 passes of
		// 4, 4 and 2 poses; 0 poses gives no passes.
		var passCount = (System.Int32)System.Math.Ceiling(poses.Length / (System.Single)tileCount);
		for (var cameraIndex = 0; cameraIndex < GetSession().GetCameras().Count; cameraIndex++)
		{
			// poseIndex restarts for each camera, and the tile loops advance it over every tile.
			var poseIndex = 0;
			for (var pass = 0; pass < passCount; pass++)
			{
				var remaining = poses.Length - poseIndex;
				var count = System.Math.Min(tileCount, remaining);
				var rendered = RenderView(cameraIndex, poses, poseIndex, count);
				// Pose k of a pass is read from tile column k mod TilesX and row k div TilesX;
				// with TilesX 2, pose 3 uses the region at (Width, Height).
				for (var tileY = 0; tileY < TilesY; tileY++)
				{
					for (var tileX = 0; tileX < TilesX; tileX++)
					{
						// In the last pass the index runs past the pose count; those empty tiles
						// are skipped.
						if (poseIndex < poses.Length)
						{
							var region = new SharpDX.Rectangle(tileX * Width, tileY * Height, Width, Height);
							scores[poseIndex] += ComputeScore(region, rendered, cameraIndex) * Rig.GetWeight(poses[poseIndex], cameraIndex);
						}
						poseIndex++;
					}
				}
			}
		}
		return scores;
	}

	public SharpDX.Rectangle[] GetViewBounds() => ViewBounds;
}
