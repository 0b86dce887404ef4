/*
 * Renders a skinned character in many candidate poses from every session camera into slices of one
 * array render target, then hands that target to a GPU batch processor that reduces it to per-pose
 * results and reads them back. Attach must run first: it rebuilds every per-session resource
 * (filters, character rigs, camera copies, depth-correction stages, per-camera layers, the
 * accumulation target and the batch processor), and the Update, Evaluate, Prepare and GetResult
 * paths all share these. Prepare draws the other characters into per-camera depth layers and, for
 * depth video, corrects the foreground depth textures. Those outputs feed SetupCameraTargets on
 * every later render. GetResult composes a filtered, bounded preview of the current pose for the
 * current camera.
 */
using cytaRia;

using zalleLixMath;

using System;
using System.Collections.Generic;
using System.Linq;

public sealed class PoseCaptureRenderer : ActionTarget {
    protected readonly SharpDX.Toolkit.Graphics.GraphicsDevice Device;

    /// <summary>
    /// Skins and draws the character; callers set its camera, lighting and textures before each
    /// DrawInstances.
    /// </summary>
    protected readonly CharacterRenderer3 SceneBinder;

    /// <summary>
    /// Size of one tile; the accumulation target is TargetWidth×TileWidth wide and
    /// TargetHeight×TileHeight high.
    /// </summary>
    protected readonly int TargetWidth;

    protected readonly int TargetHeight;

    public readonly int TileWidth;

    public readonly int TileHeight;

    /// <summary>
    /// Number of poses held in the pose batch; Update draws this many, and it sets the slice count
    /// per camera.
    /// </summary>
    protected readonly int PoseCount;

    /// <summary>
    /// Written into every slice before each accumulation pass, so slices a pass does not reach keep
    /// this value.
    /// </summary>
    protected readonly SharpDX.Color ClearColor = new SharpDX.Color(0, 128, 128, 128);

    protected SharpDX.Toolkit.Graphics.PixelFormat Format;

    /// <summary>
    /// Array render target built in Attach; RenderBlocks picks one slice per camera and pass.
    /// </summary>
    protected SharpDX.Toolkit.Graphics.RenderTarget2D AccumulationTarget;

    /// <summary>
    /// Sized to one tile and shared by every slice; RenderBlocks clears it before each mask group's
    /// draw.
    /// </summary>
    protected readonly SharpDX.Toolkit.Graphics.DepthStencilBuffer DepthBuffer;

    /// <summary>
    /// Forwarded to RunWeightedPasses after each accumulation.
    /// </summary>
    private bool blendLayers;

    /// <summary>
    /// Allocated only for depth video; null otherwise, and DisposeResources checks this before
    /// disposing them.
    /// </summary>
    protected CameraTextureEffect[] depthMappers;

    protected DepthCorrectionRenderer[] depthCorrectors;

    protected SharpDX.Toolkit.Graphics.Texture2DBase[] correctedTextures;

    protected SharpDX.Toolkit.Graphics.DepthStencilBuffer[] depthBuffers;

    /// <summary>
    /// One per camera, paired with depthBuffers; RenderDepthLayers draws the non-selected
    /// characters into them.
    /// </summary>
    protected SharpDX.Toolkit.Graphics.RenderTarget2D[] renderTargets;

    // preview auxiliary
    protected SharpDX.Toolkit.Graphics.Texture2DBase[] outputTextures;

    /// <summary>
    /// Every outputTextures entry points at this when the session has a single character.
    /// </summary>
    protected readonly SharpDX.Toolkit.Graphics.Texture2D blankTexture;

    /// <summary>
    /// One rig per session character, indexed by SelectedCharacterIndex.
    /// </summary>
    protected CameraViewBinder[] characterRigs;

    protected GpuBatchProcessor batchRenderer;

    protected readonly float[] ScaleFactors = new float[] { 1.0f, 0.0f, 1.0f, 0.0f };

    // effects

    protected readonly TextureBlendEffect Effect;

    protected readonly TexturePostProcessor ForegroundFilter;

    protected readonly TexturePostProcessor BackgroundFilter;

    /// <summary>
    /// One refine filter per camera, built in Attach at twice that camera's resolution.
    /// </summary>
    protected TexturePostProcessor[] CompositeFilters;

    // data to pass to shaders

    protected List<evveTix.Optics.Camera> Cameras;

    /// <summary>
    /// Single entry returned by GetOverlayColor and passed to the blend effect.
    /// </summary>
    protected readonly SharpDX.Vector4[] OverlayColors = new[] { new SharpDX.Vector4(1.0f, 1 / 5.0f, 0.0f, 0.0f) };

    // multisampling related variables
    private readonly int blocksPerPass;

    private readonly int slicesPerCamera;

    /// <summary>
    /// Parallel to blendStates: RenderBlocks draws one instance group per mask and uses
    /// blendStates[i] for group i.
    /// </summary>
    private readonly SharpDX.Direct3D11.ColorWriteMaskFlags[] colorWriteMasks;

    private readonly SharpDX.Toolkit.Graphics.BlendState[] blendStates;

    private PoseStore[] chainPoses;

    /// <summary>
    /// Poses of jointSet's skin drawn into size by size tiles, one tile and one write mask per
    /// block, so each pass holds one pose and each camera one slice per pose. The blend effect and
    /// the two filters are named after their fields (the source holds no names for them).
    /// </summary>
    public PoseCaptureRenderer(
        SharpDX.Toolkit.Content.ContentManager content,
        int size,
        int poseCount,
        string[] jointSet ) : base( content ) {

        Device = GraphicsDeviceExtensions.GetGraphicsDevice( content );
        TargetWidth = size;
        TargetHeight = size;
        TileWidth = 1;
        TileHeight = 1;
        PoseCount = poseCount;
        colorWriteMasks = new[] { SharpDX.Direct3D11.ColorWriteMaskFlags.All };
        blendStates = new[] { Device.BlendStates.Opaque };
        // With one 1×1 tile and one write mask a pass holds one block, so slicesPerCamera equals
        // PoseCount: 8 poses give 8 slices per camera.
        blocksPerPass = TileWidth * TileHeight * colorWriteMasks.Length;
        slicesPerCamera = (int)Math.Ceiling( (float)PoseCount / blocksPerPass );
        // Built for poseCount instances at tile size, so each instance fills one size by size
        // slice.
        SceneBinder = new CharacterRenderer3( size, size, content, poseCount, jointSet, null );
        Effect = new TextureBlendEffect( content, nameof( Effect ), PixelFormats2.Rgba32Float, size, size );
        ForegroundFilter = CreatePostProcessor( content, nameof( ForegroundFilter ), PixelFormats2.Rgba32Float, size, size );
        BackgroundFilter = CreatePostProcessor( content, nameof( BackgroundFilter ), PixelFormats2.Rgba32Float, size, size );
        DepthBuffer = GraphicsExtensions.CreateDepthStencilBuffer( Device, size, size, SharpDX.Toolkit.Graphics.DepthFormat.Depth16, false, 1 );
    }

    public int GetTargetWidth() {
        return TargetWidth;
    }

    public int GetTargetHeight() {
        return TargetHeight;
    }

    public bool GetBlendLayers() {
        return blendLayers;
    }

    public void SetBlendLayers(
        bool value) {

        this.blendLayers = value;
    }

    public PoseBufferUploader GetAbsolutePoseBatch() { return SceneBinder.skinner.AbsPoseBatch; }

    public override SharpDX.Toolkit.Graphics.Buffer<float> GetOutputBuffer() {
        return batchRenderer.GetResultBuffer();
    }

    public override void Attach(
        SessionSnapshot session) {

        // initialize

        SetSession(session);

        // initialize and dispose targets

        DisposeResources();

        // Depth video needs a float target to hold depth values; colour fits 8-bit unsigned
        // normalized.
        Format = ChoosePixelFormat(GetSession().GetCameras().Count);

        // choose techniques

        if ( GetSession().GetIsDepthVideo()) {
            // Depth video composites with the "depth" technique; colour video uses "passthrough".
            Effect.GetEffect().CurrentTechnique = Effect.GetEffect().Techniques[ "depth" ];
        } else {
            Effect.GetEffect().CurrentTechnique = Effect.GetEffect().Techniques[ "passthrough" ];
        }

        // refine auxiliary
        CompositeFilters = new TexturePostProcessor[GetSession().GetCameras().Count];

        // Filters are twice each camera's resolution, e.g. a 640×480 camera gets a 1280×960
        // filter; RenderCameraPreview doubles the spine bounds to match.
        for ( var j = 0; j < GetSession().GetCameras().Count; j++ ) {
            CompositeFilters[ j ] = CreatePostProcessor(
                Content,
                "refine",
                PixelFormats2.Rgba8Unorm,
                (int)(GetSession().GetCameras()[j].ResolutionWidth * 2.0f),
                (int)(GetSession().GetCameras()[j].ResolutionHeight * 2.0f) );
        }

        ///
        /// backgrounding
        ///
        SceneBinder.SetUseFpTechnique( Format != PixelFormats2.Rgba8Unorm );
        SceneBinder.SetUseZTechnique( GetSession().GetIsDepthVideo() );

        // character

        characterRigs = new CameraViewBinder[ GetSession().GetCharacters().Length ];

        // Each rig is told about the pose count and every session camera.
        for ( var j = 0; j < GetSession().GetCharacters().Length; j++ ) {
            characterRigs[ j ] = new CameraViewBinder(
                Content,
                PoseCount,
                GetSession().GetCharacters()[ j ],
                GetSession().GetCameras() );
        }

        // auxiliary shaders setup

        Cameras = new List<evveTix.Optics.Camera>();

        // Cameras keeps one entry per session camera in the same order, because SyncCameras,
        // ApplyCorrections and the draw paths index both lists with the same j.
        for ( var j = 0; j < GetSession().GetCameras().Count; j++ ) {
            var camera = GetSession().GetCameras()[ j ].Clone();
            Cameras.Add( camera );
        }

        // depth filtering

        if ( GetSession().GetIsDepthVideo() ) {
            depthMappers = new CameraTextureEffect[ Cameras.Count ];
            depthCorrectors = new DepthCorrectionRenderer[ Cameras.Count ];
            correctedTextures = new SharpDX.Toolkit.Graphics.Texture2DBase[ Cameras.Count ];

            for ( var j = 0; j < Cameras.Count; j++ ) {
                depthMappers[ j ] = new CameraTextureEffect(
                    Content,
                    PixelFormats2.R32Float,
                    Cameras[ j ].ResolutionWidth,
                    Cameras[ j ].ResolutionHeight,
                    1.0 );

                depthCorrectors[ j ] = new DepthCorrectionRenderer( Content, PixelFormats2.R32Float, Cameras[ j ].ResolutionWidth, Cameras[ j ].ResolutionHeight );

                // Stays null until ApplyCorrections runs, so GetForegroundTexture returns null for
                // depth video before then.
                correctedTextures[ j ] = null;
            }
        }

        // preview auxiliary shaders setup
        renderTargets = new SharpDX.Toolkit.Graphics.RenderTarget2D[ Cameras.Count ];
        depthBuffers = new SharpDX.Toolkit.Graphics.DepthStencilBuffer[ Cameras.Count ];
        outputTextures = new SharpDX.Toolkit.Graphics.Texture2DBase[ Cameras.Count ];

        // Each camera's R32Float target and depth buffer are cleared once here so they hold
        // defined contents before the first Prepare draws into them.
        for ( var j = 0; j < Cameras.Count; j++ ) {
            renderTargets[ j ] = GraphicsExtensions.CreateRenderTarget(
                Device,
                Cameras[ j ].ResolutionWidth,
                Cameras[ j ].ResolutionHeight,
                PixelFormats2.R32Float,
                SharpDX.Toolkit.Graphics.TextureFlags.RenderTarget | SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource,
                1 );

            depthBuffers[ j ] = GraphicsExtensions.CreateDepthStencilBuffer(
                Device,
                Cameras[ j ].ResolutionWidth,
                Cameras[ j ].ResolutionHeight,
                SharpDX.Toolkit.Graphics.DepthFormat.Depth16,
                true,
                1 );

            // Stays null until RenderDepthLayers publishes either the rendered layer or
            // blankTexture.
            outputTextures[ j ] = null;

            Device.SetRenderTargets( depthBuffers[ j ], renderTargets[ j ] );
            Device.Clear(
                SharpDX.Toolkit.Graphics.ClearOptions.DepthBuffer | SharpDX.Toolkit.Graphics.ClearOptions.Target,
                new SharpDX.Vector4( 100.0f, 100.0f, 100.0f, 100.0f ),
                1.0f,
                0 );
        }

        // target to hold calculation results - verts, poses, etc.
        AccumulationTarget = GraphicsExtensions.CreateRenderTarget(
            Device,
            TargetWidth * TileWidth,
            TargetHeight * TileHeight,
            Format,
            SharpDX.Toolkit.Graphics.TextureFlags.RenderTarget | SharpDX.Toolkit.Graphics.TextureFlags.ShaderResource,
            GetSession().GetCameras().Count * slicesPerCamera );

        // Array size is cameras × slicesPerCamera, e.g. 2 cameras and 8 poses give 16 slices. The
        // batch processor built next reads this target and receives PoseCount / 4 by integer
        // division, so 8 and 10 poses both give 2.
        Device.Clear( AccumulationTarget, ClearColor );

        // postprocess
        batchRenderer = new GpuBatchProcessor(
            Content,
            PoseCount / 4,
            GetSession().GetCameras().Count,
            AccumulationTarget,
            TargetWidth,
            TargetHeight );
    }

    /// <summary>
    /// Copies the session light into SceneBinder and refreshes the camera copies; needs Attach
    /// first because SyncCameras walks Cameras.
    /// </summary>
    public override void ConfigurePipeline() {
        SceneBinder.SetLightPosition( GetSession().GetLight().Position );
        SceneBinder.SetAmbientLight( GetSession().GetLight().AmbientLightIntensity );

        SyncCameras();
    }

    /// <summary>
    /// Releases what Attach creates and nulls the references, so Attach can call it on its first
    /// run while every field is still null.
    /// </summary>
    protected void DisposeResources() {
        DisposableHelper.SafeDispose(
            batchRenderer,
            AccumulationTarget );

        batchRenderer = null;
        AccumulationTarget = null;

        if ( characterRigs != null ) {
            foreach ( var j in characterRigs ) {
                j.Dispose();
            }

            characterRigs = null;
        }

        // The per-camera targets and depth buffers are disposed only inside this branch, which
        // matches Attach creating them after CompositeFilters.
        if ( CompositeFilters != null ) {
            IEnumerable<IDisposable> disposables = CompositeFilters.Cast<IDisposable>();

            // depthCorrectors is allocated together with depthMappers, so one check covers both.
            if ( depthMappers != null ) {
                disposables = disposables.Concat( depthMappers ).Concat( depthCorrectors );
            }

            disposables = disposables.Concat( renderTargets ).Concat( depthBuffers );

            foreach ( var j in disposables ) {
                j.Dispose();
            }
        }

        CompositeFilters = null;
        depthMappers = null;
        depthCorrectors = null;
    }

    /// <summary>
    /// Disposes the objects the constructor built, then the per-session resources, then the base
    /// class.
    /// </summary>
    protected override void DisposeManaged() {
        Effect.Dispose();
        ForegroundFilter.Dispose();
        BackgroundFilter.Dispose();

        SceneBinder.Dispose();
        DepthBuffer.Dispose();

        foreach ( var j in blendStates ) {
            DisposableHelper.SafeDispose( j );
        }

        DisposeResources();

        base.DisposeManaged();
    }

    /// <summary>
    /// Wraps any construction failure in an InvalidOperationException naming the shader, pixel
    /// format and size, with the first error kept as the inner exception.
    /// </summary>
    private TexturePostProcessor CreatePostProcessor(
        SharpDX.Toolkit.Content.ContentManager content,
        string shaderName,
        SharpDX.Toolkit.Graphics.PixelFormat pixelFormat,
        int width,
        int height ) {
        try {
            return new TexturePostProcessor(
                content,
                shaderName,
                pixelFormat,
                width,
                height );
        } catch ( Exception exception ) {
            throw new InvalidOperationException( $"PixelShader {shaderName}, pixel format {pixelFormat}, dimension {width} x {height} failed to initialized", exception );
        }
    }

    /// <summary>
    /// Colour video gets Rgba8Unorm and depth video Rgba16Float; the camera count does not change
    /// the result.
    /// </summary>
    protected SharpDX.Toolkit.Graphics.PixelFormat ChoosePixelFormat(
        int cameraCount ) {
        return !GetSession().GetIsDepthVideo()
            ? PixelFormats2.Rgba8Unorm
            : PixelFormats2.Rgba16Float;
    }

    /// <summary>
    /// Maps a supported block count to a byte count: 1→1, 16→2, 32→4, 64→4, 128→8, 256→8, 512→16;
    /// any other count, such as 2 or 48, falls through to the throw.
    /// </summary>
    protected int GetBytesPerPixel(
        int blockCount ) {
        if ( blockCount <= 32 ) {
            switch ( blockCount ) {
                case 1: return 1;
                case 16: return 2;
                case 32: return 4;
            }
        } else { // 64, 128, 256, 512
            switch ( blockCount ) {
                case 64: return 4;
                case 128: return 8;
                case 256: return 8;
                case 512: return 16;
            }
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// Same lookup with smaller values: 1→1, 16→2, 32→2, 64→4, 128→4, 256→8, 512→8; other counts
    /// throw.
    /// </summary>
    protected int GetCompactBytesPerPixel(
        int blockCount ) {
        if ( blockCount <= 32 ) {
            switch ( blockCount ) {
                case 1: return 1;
                case 16: return 2;
                case 32: return 2;
            }
        } else {
            switch ( blockCount ) {
                case 64: return 4;
                case 128: return 4;
                case 256: return 8;
                case 512: return 8;
            }
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// Draws the given poses and runs the reduction, then reads the per-pose results into the
    /// caller's weights array.
    /// </summary>
    public override void Evaluate(
        PoseStore[] poses,
        double[] weights ) {

        RenderPoses( poses );
        ApplyValues( weights );
    }

    /// <summary>
    /// Fills the absolute pose batch that UploadPoseBuffer later hands to the selected rig.
    /// </summary>
    public override void SetPoses(
        PoseStore[] poses ) {

        this.GetAbsolutePoseBatch().UploadPoses( poses );
    }

    public override void ApplyValues(
        double[] weights ) {

        this.batchRenderer.ReadBackResults( weights );
    }

    /// <summary>
    /// Draws the PoseCount poses already in the pose batch, so it counts passes from PoseCount
    /// rather than an array length and passes null poses to RenderBlocks.
    /// </summary>
    public override void Update() {
        SceneBinder.TransformSkinning();
        UploadPoseBuffer();

        Device.Clear( AccumulationTarget, ClearColor );

        ApplyStandardStates();

        var passCount = (int)Math.Ceiling( (float)PoseCount / blocksPerPass );

        for ( var j = 0; j < Cameras.Count; j++ ) {
            SetupCameraTargets( j );

            for ( var k = 0; k < passCount; k++ ) {
                var offset = blocksPerPass * k;
                // The last pass may be partial: with blocksPerPass 4 and PoseCount 10, pass 2 has
                // offset 8 and count 2.
                var count = Math.Min(
                    blocksPerPass,
                    PoseCount - offset ); // number of blocks that can be processed simultaneously; count <= multisamples count

                RenderBlocks(
                    j, // camera id
                    null,
                    k,
                    count );
            }
        }

        // Targets are unbound before the reduction because it reads AccumulationTarget.
        Device.ResetTargets();

        batchRenderer.RunWeightedPasses( GetSession().GetCurrentCameraIndex(), GetBlendLayers() );

        // Restores default blend state, shader stages and targets for whatever draws next.
        Device.SetBlendState( Device.BlendStates.Default );
        Device.ResetShaderStages();
        Device.ResetTargets();
    }

    /// <summary>
    /// Copies each session camera onto the entry with the same index, replacing any per-pose camera
    /// that RenderBlocksIndividually copied in.
    /// </summary>
    private void SyncCameras() {
        for ( var j = 0; j < this.Cameras.Count; j++ ) {
            _ = GetSession().Foreground;
            GetSession().GetCameras()[ j ].CopyTo( this.Cameras[ j ] );
        }
    }

    /// <summary>
    /// The selected character's rig uploads its matrices from the absolute pose batch and returns
    /// UV shifts that SceneBinder needs for the following draws; SelectedCharacterIndex must index
    /// characterRigs.
    /// </summary>
    protected void UploadPoseBuffer() {
        var shifts = characterRigs[ GetSession().SelectedCharacterIndex ].UploadMatrices( GetAbsolutePoseBatch() );
        SceneBinder.SetUvShifts( shifts );
    }

    public void RenderPoses(
        PoseStore[] poses ) {

        RenderPoses( poses, null );
    }

    /// <summary>
    /// Skins the given poses, then draws and reduces them; an empty array gives zero passes but
    /// still clears the target and runs the reduction.
    /// </summary>
    public void RenderPoses(
        PoseStore[] poses,
        PoseSampler sampler ) {

        SceneBinder.TransformSkinning( poses );
        RenderPosesCore( poses, sampler );

        Device.ResetTargets();
    }

    protected void RenderPosesCore(
        PoseStore[] poses,
        PoseSampler sampler ) {

        UploadPoseBuffer();
        Device.Clear( AccumulationTarget, ClearColor );

        ApplyStandardStates();

        var passCount = (int)Math.Ceiling(
            (float)poses.Length / blocksPerPass );

        for ( var j = 0; j < Cameras.Count; j++ ) {
            SetupCameraTargets( j );

            for ( var k = 0; k < passCount; k++ ) {
                var offset = blocksPerPass * k;
                var count = Math.Min(
                    blocksPerPass,
                    poses.Length - offset ); // number of blocks that can be processed simultaneously; count <= multisamples count

                RenderBlocks(
                    j, // camera id
                    poses,
                    k,
                    count );
            }
        }

        // Unbinds targets before the reduction reads the accumulation target.
        Device.ResetTargets();

        batchRenderer.RunWeightedPasses( GetSession().GetCurrentCameraIndex(), GetBlendLayers() );

        Device.SetBlendState( Device.BlendStates.Default );
        Device.ResetShaderStages();
    }

    /// <summary>
    /// Draws one pass of up to blocksPerPass poses for one camera into the slice for that camera
    /// and pass; each write mask takes the next TileWidth×TileHeight instances.
    /// </summary>
    private void RenderBlocks(
        int cameraIndex,
        PoseStore[] poses,
        int blockIndex,
        int blockCount ) {

        // Slices are grouped by camera: with slicesPerCamera 8, camera 1 and pass 3 use slice
        // 1×8+3 = 11.
        var slice = cameraIndex * slicesPerCamera + blockIndex;

        Device.SetRenderTargets(
            DepthBuffer,
            AccumulationTarget.RenderTargetView[ SharpDX.Toolkit.Graphics.ViewType.Single, slice, 0 ] );

        SceneBinder.SetCamera(
            Cameras[ cameraIndex ].View,
            Cameras[ cameraIndex ].Projection,
            Cameras[ cameraIndex ].Position,
            Cameras[ cameraIndex ].Direction,
            cameraIndex,
            Cameras.Count );

        ApplyStandardStates();

        for ( var i = 0; i < colorWriteMasks.Length; i++ ) {
            // Depth is cleared for each mask group so a group's depth test ignores earlier groups
            // in the same slice.
            Device.Clear(
                DepthBuffer,
                SharpDX.Direct3D11.DepthStencilClearFlags.Depth,
                1,
                0 );

            Device.SetBlendState( blendStates[ i ] );

            // With 4 tiles and blockCount 6, mask 0 draws 4 instances, mask 1 draws 2, and a third
            // mask would get −2 and be skipped by the check below.
            var instanceCount = Math.Min(
                TileHeight * TileWidth,
                blockCount - i * TileHeight * TileWidth );

            if ( instanceCount > 0 ) {
                // With blocksPerPass 8, 4 tiles, blockIndex 2 and mask 1, drawing starts at
                // instance 16+4 = 20.
                var firstInstance = blockIndex * blocksPerPass + i * TileHeight * TileWidth;

                SceneBinder.DrawInstances( firstInstance, instanceCount );
            }
        }

        SceneBinder.ResetBuffers();
    }

    /// <summary>
    /// Same slice layout as RenderBlocks but with one draw per pose, so each pose can first set its
    /// own camera and appearance; poses must be non-null here.
    /// </summary>
    private void RenderBlocksIndividually(
        int cameraIndex,
        PoseStore[] poses,
        int blockIndex,
        int blockCount ) {

        var slice = cameraIndex * slicesPerCamera + blockIndex;

        for ( var i = 0; i < colorWriteMasks.Length; i++ ) {
            Device.Clear(
                DepthBuffer,
                SharpDX.Direct3D11.DepthStencilClearFlags.Depth,
                1,
                0 );

            var passStart = blockIndex * blocksPerPass + i * TileHeight * TileWidth;

            for ( var row = 0; row < TileHeight; row++ ) {
                var rowStart = passStart + row * TileWidth;

                for ( var column = 0; column < TileWidth; column++ ) {
                    var index = rowStart + column;

                    // Indices past the block are skipped: with 4 tiles and blockCount 3, the
                    // fourth index draws nothing.
                    if ( index >= blockIndex * blocksPerPass + blockCount ) {
                        continue;
                    } // extra passes

                    // move camera due to shift map
                    if ( poses[ index ].Cameras != null ) {
                        // The copied camera stays in Cameras until SyncCameras copies the session
                        // camera back.
                        poses[ index ].Cameras[ cameraIndex ].CopyTo( Cameras[ cameraIndex ] );
                    }

                    if ( poses[ index ].Appearance != null ) {
                        SceneBinder.ApplyAppearance( poses[ index ].Appearance );
                    }

                    // draw scene into compound multisample back buffer
                    var camera = Cameras[ cameraIndex ];

                    Device.SetRenderTargets( DepthBuffer, AccumulationTarget.RenderTargetView[ SharpDX.Toolkit.Graphics.ViewType.Single, slice, 0 ] );

                    ApplyStandardStates();
                    Device.SetBlendState( blendStates[ i ] );

                    SceneBinder.SetCamera( camera.View, camera.Projection, camera.Position, camera.Direction, cameraIndex, Cameras.Count );

                    SceneBinder.DrawInstances( index, 1 );
                    SceneBinder.ResetBuffers();
                } // slicing in block
            } // blocks in pass
        } // refinement
    }

    /// <summary>
    /// Returns true when no pose has an Appearance or Cameras, and also for an empty array; any
    /// pose with Cameras throws NotImplementedException, so per-pose cameras never reach
    /// RenderBlocksIndividually through RenderCompositePass.
    /// </summary>
    protected static bool HasNoCorrections(
        PoseStore[] poses
    ) {
        var noCorrections = true;

        foreach ( var j in poses ) {
            if ( j.Appearance != null || j.Cameras != null )
                noCorrections = false;

            if ( j.Cameras != null )
                throw new NotImplementedException();
        }

        return noCorrections;
    }

    /// <summary>
    /// States shared by every pose draw: default depth test, front-face culling and opaque
    /// blending.
    /// </summary>
    protected void ApplyStandardStates() {
        Device.SetDepthStencilState( Device.DepthStencilStates.Default );
        Device.SetRasterizerState( Device.RasterizerStates.CullFront );
        Device.SetBlendState( Device.BlendStates.Opaque );
    }

    /// <summary>
    /// Null when the session has no foreground; for depth video it returns the corrected texture,
    /// which is null until ApplyCorrections fills it.
    /// </summary>
    protected SharpDX.Toolkit.Graphics.Texture2DBase GetForegroundTexture(
        int cameraIndex
    ) {
        SharpDX.Toolkit.Graphics.Texture2DBase texture = null;

        if ( GetSession().Foreground != null ) {
            texture = GetSession().GetIsDepthVideo() ? correctedTextures[ cameraIndex ] : GetSession().Foreground[ cameraIndex ];
        }

        return texture;
    }

    protected SharpDX.Toolkit.Graphics.Texture2D GetBackgroundTexture(
        int cameraIndex
    ) {
        SharpDX.Toolkit.Graphics.Texture2D texture = null;

        if ( GetSession().Background != null ) {
            // Background entries are cast to Texture2D, so any other texture type makes the cast
            // throw.
            texture = (SharpDX.Toolkit.Graphics.Texture2D)GetSession().Background[ cameraIndex ];
        }

        return texture;
    }

    protected void SetupCameraTargets(
        int cameraIndex
    ) {
        // For depth video SceneBinder.Background keeps whatever it held; only colour video rebinds
        // it per camera.
        if ( !GetSession().GetIsDepthVideo() ) {
            SceneBinder.Background = GetBackgroundTexture( cameraIndex );
        }

        SceneBinder.Foreground = GetForegroundTexture( cameraIndex );

        // This is null before the first Prepare, then holds either the other characters' layer or
        // blankTexture.
        SceneBinder.SetOtherCharactersTexture(
            outputTextures[ cameraIndex ] );
    }

    public void NoOp() {
    }

    public override void SetSource(
        IFloatBufferProvider provider ) {

        // The provider must also implement IBuffered of Quaternion, otherwise the cast throws
        // InvalidCastException.
        this.GetAbsolutePoseBatch().BindPoseBuffer( ((IBuffered<SharpDX.Quaternion>)provider).GetBuffer() );
    }

    public override void Prepare(
        SessionSnapshot session,
        int frame ) {

        SetSession( session );
        UpdateAll();
    }

    /// <summary>
    /// RenderDepthLayers and UpdateCharacterPose both set appearances on SceneBinder; running
    /// UpdateCharacterPose second leaves the selected character's appearance in place for later
    /// draws.
    /// </summary>
    protected void UpdateAll() {
        RenderDepthLayers();
        UpdateCharacterPose();
        ApplyCorrections();
    }

    protected void UpdateCharacterPose() {
        characterRigs[ GetSession().SelectedCharacterIndex ].UpdateCameras( Cameras );
        SceneBinder.ApplyAppearance( GetSession().GetSelectedAppearance() );
    }

    /// <summary>
    /// Applies only to depth video with both background and foreground: each foreground is mapped
    /// through its background with the matching camera, then shifted with the table the session
    /// provider returns for that camera index.
    /// </summary>
    protected void ApplyCorrections() {
        if ( GetSession().GetIsDepthVideo() ) {
            if ( GetSession().Background == null || GetSession().Foreground == null ) {
                return;
            }

            // depthMappers, Cameras and correctedTextures are indexed with the same j, so
            // Foreground must not be longer than the camera list.
            for ( var j = 0; j < GetSession().Foreground.Length; j++ ) {
                var mapped = depthMappers[ j ].RenderWithCamera(
                    GetSession().Foreground[ j ],
                    (SharpDX.Toolkit.Graphics.Texture2D)GetSession().Background[ j ],
                    Cameras[ j ] );

                var shiftsTable = GetSession().GetDepthCorrectionShiftsProvider().Invoke( j );

                depthCorrectors[ j ].SetShiftsTable( shiftsTable );
                correctedTextures[ j ] = depthCorrectors[ j ].Render( mapped );
            }
        }
    }

    /// <summary>
    /// With more than one character, draws every non-selected character once per camera into that
    /// camera's R32Float layer, which SetupCameraTargets then hands to SceneBinder; with one
    /// character each layer becomes blankTexture.
    /// </summary>
    protected void RenderDepthLayers() {
        if ( GetSession().GetCharacters().Length > 1 ) {
            characterRigs[ GetSession().SelectedCharacterIndex ].UpdateCameras( Cameras );
            var single = new[] { new PoseStore() };

            // Each camera's layer is cleared once before any character is drawn, so characters
            // stack through the shared depth test; the entry stays null while its target is being
            // drawn into.
            for ( var j = 0; j < Cameras.Count; j++ ) {
                outputTextures[ j ] = null;

                Device.SetRenderTargets( depthBuffers[ j ], renderTargets[ j ] );
                Device.Clear(
                    SharpDX.Toolkit.Graphics.ClearOptions.DepthBuffer | SharpDX.Toolkit.Graphics.ClearOptions.Target,
                    new SharpDX.Vector4( 100.0f, 100.0f, 100.0f, 100.0f ),
                    1.0f,
                    0 );
            }

            for ( var k = 0; k < GetSession().GetCharacters().Length; k++ ) {
                if ( k == GetSession().SelectedCharacterIndex ) {
                    continue;
                }

                SceneBinder.ApplyAppearance( GetSession().GetCharacterFrames()[ k ].Appearance );
                // One PoseStore is reused; only KeyPose1 changes per character before skinning.
                single[ 0 ].KeyPose1 = GetSession().GetCharacterFrames()[ k ].KeyPose1;
                SceneBinder.TransformSkinning( single );
                // The simple Z technique stays on for all layer draws and is switched off after
                // the loop.
                SceneBinder.SetUseSimpleZTechnique( true );

                for ( var j = 0; j < Cameras.Count; j++ ) {
                    Device.SetRenderTargets( depthBuffers[ j ], renderTargets[ j ] );
                    // The viewport covers the whole camera target, whose size follows the camera
                    // resolution, not the tile size.
                    var viewport = default(SharpDX.ViewportF);
                    viewport.X = 0.0f;
                    viewport.Y = 0.0f;
                    viewport.Width = renderTargets[ j ].Width;
                    viewport.Height = renderTargets[ j ].Height;
                    viewport.MinDepth = 0.0f;
                    viewport.MaxDepth = 1.0f;
                    Device.Viewport = viewport;
                    Device.SetDepthStencilState( Device.DepthStencilStates.Default );
                    Device.SetRasterizerState( Device.RasterizerStates.CullFront );
                    Device.SetBlendState( Device.BlendStates.Opaque );

                    var camera = Cameras[ j ];

                    SceneBinder.SetCamera(
                        camera.View,
                        camera.Projection,
                        camera.Position,
                        camera.Direction,
                        j,
                        Cameras.Count );

                    // Instance 0 is the single pose just skinned.
                    SceneBinder.DrawInstances( 0, 1 );
                    SceneBinder.ResetBuffers();
                }
            }

            Device.ResetTargets();
            SceneBinder.SetUseSimpleZTechnique( false );

            // Layers are published only after every character has been drawn and targets are
            // unbound.
            for ( var j = 0; j < Cameras.Count; j++ ) {
                outputTextures[ j ] = renderTargets[ j ];
            }

            return;
        }

        // preview with single ghost
        for ( var j = 0; j < Cameras.Count; j++ ) {
            outputTextures[ j ] = blankTexture;
        }
    }

    public override SharpDX.Toolkit.Graphics.Texture2DBase GetResult() {
        // Corrections run here as well as in Prepare, so the preview uses corrected textures built
        // from the session's current textures.
        this.ApplyCorrections();

        var cameraIndex = GetSession().GetCurrentCameraIndex();

        var result = RenderCameraPreview( cameraIndex );

        return result;
    }

    protected SharpDX.Vector4 GetOverlayColor() {
        return this.OverlayColors[ 0 ];
    }

    /// <summary>
    /// Composes one preview for a camera: draws the selected character's current pose, filters
    /// background and foreground inside the spine box, blends them with the render, then refines
    /// inside the spine box doubled to match the filter's 2× scale.
    /// </summary>
    private SharpDX.Toolkit.Graphics.Texture2DBase RenderCameraPreview(
        int cameraIndex ) {

        // refine shift maps and masks
        var poses = new PoseStore[1];
        poses[ 0 ] = new PoseStore();
        poses[ 0 ].KeyPose1 = GetSession().GetSelectedCharacter().CurrentPose.Clone();

        // Block 0 with count 1 lands in slice cameraIndex × slicesPerCamera.
        var rendered = RenderCompositePass( cameraIndex, poses, 0, 1 );

        var fullBounds = new FloatRectangle(
            0.0f,
            0.0f,
            TargetWidth,
            TargetHeight);

        var spineBounds = ComputeSpineBounds.ComputeSpineBox( GetSession().GetSelectedCharacter(), poses[ 0 ].KeyPose1, GetSession().GetCameras()[ cameraIndex ] );

        // color filtering

        SharpDX.Toolkit.Graphics.Texture2DBase background = null;
        SharpDX.Toolkit.Graphics.Texture2DBase foreground = null;

        if ( GetSession().Background != null ) {
            background = BackgroundFilter.DrawInBounds(
                (SharpDX.Toolkit.Graphics.Texture2DBase)GetSession().Background[ cameraIndex ],
                fullBounds,
                spineBounds );
        }

        if ( GetSession().Foreground != null ) {
            foreground = ForegroundFilter.DrawInBounds(
                GetSession().GetIsDepthVideo() ? correctedTextures[ cameraIndex ] : GetSession().Foreground[ cameraIndex ],
                fullBounds,
                spineBounds );
        }

        // Without a background the render stands in for both inputs and replaces any filtered
        // foreground as well.
        if ( background == null ) {
            background = rendered;
            foreground = rendered;
        }

        // final refinement
        var overlay = GetOverlayColor();
        // The overlay vector goes into the "SourceBlocksCount" parameter, and the camera index is
        // passed as a float in "PassId".
        Effect.GetEffect().Parameters[ "SourceBlocksCount" ].SetValue( overlay );
        Effect.GetEffect().Parameters[ "PassId" ].SetValue( (float)cameraIndex );
        var blended = Effect.RenderBounded(
            rendered,
            background,
            foreground,
            fullBounds,
            fullBounds );

        // First draws this camera's foreground, which is null without a foreground or, for depth
        // video, before corrections exist.
        CompositeFilters[ cameraIndex ].Draw(
            GetForegroundTexture( cameraIndex ) );

        // Doubled to match the composite filter's 2× resolution: a spine box at (10, 20) sized
        // 30×40 becomes (20, 40) sized 60×80.
        var scaledBounds = new FloatRectangle(
            spineBounds.X * 2.0f,
            spineBounds.Y * 2.0f,
            spineBounds.Width * 2.0f,
            spineBounds.Height * 2.0f );

        var result = CompositeFilters[ cameraIndex ].DrawInBounds(
            blended,
            scaledBounds,
            fullBounds );

        Device.ResetTargets();

        return result;
    }

    /// <summary>
    /// Builds one pose per tile (one with the 1×1 tile) from the selected character's current pose,
    /// jitters it, evaluates it and returns the accumulation target rather than the weights.
    /// </summary>
    public SharpDX.Toolkit.Graphics.Texture2DBase RenderRandomPoses() {
        // build random poses for depth/color sanity
        var poses = new PoseStore[ TileHeight * TileWidth ];
        var rnd = new Random();

        for ( var j = 0; j < poses.Length; j++ ) {
            poses[ j ] = new PoseStore();
            poses[ j ].KeyPose1 = GetSession().GetSelectedCharacter().CurrentPose.Clone();

            for ( var k = 0; k < poses[ j ].KeyPose1.Rotations.Length; k++ ) {
                var rotation = SharpDX.Quaternion.RotationYawPitchRoll(
                    0.1f * (float)rnd.NextDouble(),
                    0.1f * (float)rnd.NextDouble(),
                    0.1f * (float)rnd.NextDouble() );

                // Each joint gets yaw, pitch and roll each in [0, 0.1) radians, applied on top of
                // the T-pose rotation for that joint.
                poses[ j ].KeyPose1.Rotations[ k ] = rotation * GetSession().GetSelectedCharacter().TPose.Rotations[ k ];
            }

            poses[ j ].KeyPose1.Translation = GetSession().GetSelectedCharacter().TPose.Translation;
            // X and Y move by 5 × (−0.5 + [0, 1)), a random offset in [−2.5, 2.5) from the T-pose
            // translation.
            poses[ j ].KeyPose1.Translation.X += 5.0f * ( -0.5f + (float)rnd.NextDouble() );
            poses[ j ].KeyPose1.Translation.Y += 5.0f * ( -0.5f + (float)rnd.NextDouble() );
        }

        var weights = new double[ poses.Length ];
        // The weights array only receives the reduction results; the caller gets the rendered
        // target.
        this.Evaluate( poses, weights );

        Device.ResetTargets();

        return this.AccumulationTarget;
    }

    /// <summary>
    /// Draws given poses for one camera and block after refreshing lights, cameras, selected
    /// character and skinning; unlike RenderPosesCore it runs no reduction and returns
    /// AccumulationTarget.
    /// </summary>
    protected SharpDX.Toolkit.Graphics.Texture2DBase RenderCompositePass(
        int cameraIndex,
        PoseStore[] poses,
        int blockIndex,
        int blockCount ) {

        Device.Clear( AccumulationTarget, ClearColor );

        SetupCameraTargets( cameraIndex );

        // per block fixed state
        SceneBinder.SetLightPosition( GetSession().GetLight().Position );
        SceneBinder.SetAmbientLight( GetSession().GetLight().AmbientLightIntensity );
        // SyncCameras runs before UpdateCharacterPose so the rig receives session cameras, not a
        // per-pose camera left by an earlier individual draw.
        SyncCameras();

        // sparse array in store; assigned per block
        UpdateCharacterPose();
        SceneBinder.TransformSkinning( poses );

        UploadPoseBuffer();

        ApplyStandardStates();

        // Poses without per-pose appearance share one instanced draw group; otherwise each pose is
        // drawn on its own.
        if ( HasNoCorrections( poses ) ) {
            RenderBlocks( cameraIndex, poses, blockIndex, blockCount );
        } else {
            RenderBlocksIndividually( cameraIndex, poses, blockIndex, blockCount );
        }

        Device.ResetTargets();
        Device.SetBlendState( Device.BlendStates.Default );

        return this.AccumulationTarget;
    }

    public SharpDX.Toolkit.Graphics.Texture2DBase GetRenderTarget() {
        return this.AccumulationTarget;
    }
}
