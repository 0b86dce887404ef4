/*
 * Turns one depth frame per camera into a cloud of instanced points and draws them. Render sends
 * each camera's texture and stimulus through that camera's CameraTextureEffect to get a depth
 * texture. The depth textures go to the evaluator and the overlay renderer, whose point buffer
 * feeds a compute effect that fills InstanceBuffer, and Prepare then draws that many instances of
 * a sphere or cube. All per-camera resources are rebuilt whenever the frame size or camera count
 * differs from the recorded current values. ApplyDefaults must run first, because it stores the
 * content manager and loads Effect. RenderCached and UpdateInstances are a second path: they bind
 * the same parameters and dispatch using points the caller supplies.
 */
using System;
using System.Collections.Generic;
using velveMex;
using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using evveTix.SceneGraph;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed partial class CameraFusionRenderer : InstancedShapePrimitive
{
    /// <summary>
    /// The mode picks both the compute technique in InitializeInstancingIndices and the mesh in
    /// CreateVertices; any other value makes both throw.
    /// </summary>
    public enum RenderMode
    {
        SinglePass = 0,
        PerCamera = 1,
    }

    /// <summary>
    /// Its RGB is sent to the effect with the opacity as W, and it also colours the sphere mesh.
    /// </summary>
    private Color _color;
    private RenderMode _colorRendererOverlayMode;
    private ContentManager _content;
    /// <summary>
    /// Replaced by Render or RenderCached whenever a rebuild happens, and used for the per-camera
    /// dispatch loop.
    /// </summary>
    private List<Camera> _cameras;
    protected CameraTextureEffect[] Meshes;
    /// <summary>
    /// Filled by Render with one depth texture per camera and then handed to the evaluator as a
    /// whole.
    /// </summary>
    protected Texture2DBase[] DepthTextures;
    private MultiCameraRenderer2 _evaluator;
    private CameraOverlayRenderer2 _colorRenderer;

    private bool _debugVisualizationEnabled;

    protected Effect Effect;

    /// <summary>
    /// Has one element per pixel per camera; the compute pass writes it and Prepare draws from it.
    /// </summary>
    protected Buffer<InstanceData> InstanceBuffer;

    /// <summary>
    /// Passed on to each newly built MultiCameraRenderer2.
    /// </summary>
    private Func<int, IDepthToCameraSpaceTable> _dpTables;

    /// <summary>
    /// Number of instances Prepare draws; zero turns drawing off.
    /// </summary>
    private uint _numInstances;
    /// <summary>
    /// These three record the size the resources were built for; they are zeroed after a Render
    /// with null input so that the next valid call rebuilds.
    /// </summary>
    private int _currentFrameHeight;
    private int _currentFrameWidth;
    private int _currentCamerasCount;

    public CameraFusionRenderer(List<Camera> cameras, Func<int, IDepthToCameraSpaceTable> dpTables)
    {
        // The constructor creates no GPU resources; they wait for ApplyDefaults and the first
        // Render.
        SetOpacity(0.9f);

        this._color = Color.DarkOliveGreen;

        this._cameras = cameras;

        this._dpTables = dpTables;

        // The backing field already starts at SinglePass (0), so this assignment changes nothing
        // and does not reset the world matrix.
        ColorRendererOverlayMode = RenderMode.SinglePass;
    }

    private RenderMode ColorRendererOverlayMode
    {
        get
        {
            return this._colorRendererOverlayMode;
        }
        set
        {
            // Only a real change of mode resets the world matrix, so setting the same mode every
            // frame does no extra work.
            if (this._colorRendererOverlayMode != value)
            {
                this._colorRendererOverlayMode = value;

                SetWorldMatrix(Matrix.Identity);
            }
        }
    }

    /// <summary>
    /// This flag is what Render forwards to the overlay renderer's SetCameras.
    /// </summary>
    public bool IsSmoothingEnabled()
    {
        return this._debugVisualizationEnabled;
    }

    public void SetSmoothingEnabled(bool value)
    {
        this._debugVisualizationEnabled = value;
    }

    /// <summary>
    /// Returns 0 before resources are built or after they are disposed, and otherwise the overlay
    /// renderer's MaxCameraCount.
    /// </summary>
    public int GetBoneCount()
    {
        if (this._colorRenderer == null)
        {
            return 0;
        }

        return this._colorRenderer.MaxCameraCount;
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);

        // Stored first because ExtractInitialInformation builds everything from this content
        // manager.
        this._content = scene.Content;

        // The sizes come from the first camera, so an empty camera list throws here. The
        // current-size fields stay zero, so the first Render with a nonzero size builds everything
        // again.
        this.ExtractInitialInformation(this._cameras[0].ResolutionWidth, this._cameras[0].ResolutionHeight, this._cameras.Count);

        this.Effect = GraphicsExtensions.LoadEffect(this._content, "Evaluation/EvaluateCollisions.fx");
    }

    /// <summary>
    /// Rebuilds the per-camera resources for frames of width by height from cameraCount cameras:
    /// a depth mesh per camera, the evaluator, the point gatherer and room for one instance per
    /// gathered point.
    /// </summary>
    private void ExtractInitialInformation(int width, int height, int cameraCount)
    {
        // The previous set is released before the new one is allocated, so repeated rebuilds do
        // not pile up resources.
        DisposeAllResources();
        this.Meshes = new CameraTextureEffect[cameraCount];
        // Only the array is made here; Render fills its entries.
        this.DepthTextures = new Texture2DBase[cameraCount];
        for (int i = 0; i < cameraCount; i++)
        {
            this.Meshes[i] = new CameraTextureEffect(this._content, PixelFormats2.R32Float, width, height);
        }
        this._evaluator = new MultiCameraRenderer2(this._content, this._cameras, this._dpTables);
        this._colorRenderer = new CameraOverlayRenderer2(this._content, this._evaluator, width, height);
        // One slot per pixel per camera: for example, 640 by 480 with 3 cameras gives 921,600
        // elements.
        this.InstanceBuffer = SharpDX.Toolkit.Graphics.Buffer.Structured.New<InstanceData>(GraphicsDeviceExtensions.GetGraphicsDevice(this._content), width * height * cameraCount, true);
    }

    private void DisposeAllResources()
    {
        int i = 0;

        // The bound is re-read on every pass and is zero when Meshes is null. The depth texture at
        // the same index is disposed too, which relies on both arrays having been created together
        // with equal lengths.
        while (i < (this.Meshes != null ? this.Meshes.Length : 0))
        {
            DisposableHelper.SafeDispose(this.Meshes[i]);
            DisposableHelper.SafeDispose(this.DepthTextures[i]);

            this.Meshes[i] = null;
            i++;
        }

        DisposableHelper.SafeDispose(this._evaluator, this._colorRenderer, this.InstanceBuffer);

        this._evaluator = null;
        this._colorRenderer = null;
        this.Meshes = null;
        // With the count at zero, Prepare draws nothing until new instances are computed.
        this._numInstances = 0;
    }

    public void Render(Texture2DBase[] textures,
                            TextureBuffer[] stimuli,
                            List<Camera> cameras,
                            Character3D character,
                            RenderMode mode)
    {
        // Missing input tears down every per-camera resource and clears the recorded size, but
        // keeps Effect. The next valid call rebuilds from scratch.
        if (textures == null || stimuli == null)
        {
            DisposeAllResources();
            this._currentCamerasCount = 0;
            this._currentFrameWidth = 0;
            this._currentFrameHeight = 0;
            return;
        }

        ColorRendererOverlayMode = mode;

        // The frame size comes from the first texture, or from the first stimulus when that
        // texture is null.
        int newWidth = textures[0] != null ? textures[0].Width : stimuli[0].GetWidth();
        int newHeight = textures[0] != null ? textures[0].Height : stimuli[0].GetHeight();

        // Any change rebuilds, for example going from 1280x720 to 640x480 or adding a camera.
        if (newWidth != this._currentFrameWidth || newHeight != this._currentFrameHeight || cameras.Count != this._currentCamerasCount)
        {
            this._cameras = cameras;
            this.ExtractInitialInformation(newWidth, newHeight, cameras.Count);
            this._currentFrameWidth = newWidth;
            this._currentFrameHeight = newHeight;
            this._currentCamerasCount = cameras.Count;
        }

        // The camera list and flag are passed every frame, even when nothing was rebuilt.
        this._colorRenderer.SetCameras(cameras, IsSmoothingEnabled());

        // textures, stimuli and cameras are indexed in parallel, and Meshes has cameras.Count
        // entries, so textures must not be longer than the camera list.
        for (int i = 0; i < textures.Length; i++)
        {
            this.DepthTextures[i] = this.Meshes[i].RenderWithCamera(textures[i], (Texture2D)stimuli[i], cameras[i]);
        }

        // The order matters: depth textures first, then the evaluator over all of them, then the
        // character centre, then binding the point buffer.
        this._evaluator.Render(this.DepthTextures, cameras);

        // character must not be null; its current pose is passed with it.
        this._colorRenderer.SetCharacterCenter(character, character.CurrentPose);

        this.Effect.Parameters[ResourceStrings4.GetString(-194525172)].SetResource(this._colorRenderer.GetPointBuffer());
        this.Effect.Parameters[ResourceStrings4.GetString(-194608870)].SetResource(this.InstanceBuffer);
        this.Effect.Parameters[ResourceStrings4.GetString(-194608854)].SetValue(new Vector4(this._color.ToVector3(), GetOpacity()));

        // With support, the scale is 1/(2*tileSize), so a tile size of 8 gives 0.0625; without
        // support it stays 1.
        float scale = CameraOverlayRenderer2.IsSupported ? 1f / (2 * this._colorRenderer.GetTileSize()) : 1f;
        this.Effect.Parameters[ResourceStrings4.GetString(-194633708)].SetValue(scale);

        // The total count sets the number of instances, and the prefix counts supply each camera's
        // offset for PerCamera mode.
        InitializeInstancingIndices((uint)this._colorRenderer.GetTotalCount(), this._colorRenderer.GetPrefixCounts());
    }

    private void InitializeInstancingIndices(uint numInstances, uint[] accumulateInstances)
    {
        this._numInstances = numInstances;

        // A zero count skips every dispatch, and Prepare also draws nothing.
        if (this._numInstances == 0)
        {
            return;
        }

        // The group size is read back from the effect itself, so the dispatch math follows
        // whatever the shader declares.
        int blockSize = (int)this.Effect.Parameters["BlockSize"].GetValue<uint>();

        if (ColorRendererOverlayMode == RenderMode.SinglePass)
        {
            this.Effect.CurrentTechnique = this.Effect.Techniques["SingleEvaluationPass"];
            this.Effect.Parameters[ResourceStrings4.GetString(-194608818)].SetValue(numInstances);

            // This is a ceiling division: 1000 instances with a BlockSize of 256 gives 4 groups,
            // and the last group is only partly used.
            int instanceDispatchGroupingCount = (int)Math.Ceiling((float)numInstances / blockSize);

            GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.Effect, instanceDispatchGroupingCount);
            return;
        }

        if (ColorRendererOverlayMode == RenderMode.PerCamera)
        {
            this.Effect.CurrentTechnique = this.Effect.Techniques["IndividualEvaluationPass"];

            // accumulateInstances needs _cameras.Count + 1 entries, where entry i is the first
            // instance of camera i.
            for (int i = 0; i < this._cameras.Count; i++)
            {
                // The inverse of the camera's rotation is bound as GatherToCameraSpace for that
                // camera's pass.
                Matrix matrix = Matrix.RotationQuaternion(Quaternion.Invert(this._cameras[i].Rotation));

                // For example, prefixes {0, 300, 750} give camera 1 a count of 450 instances,
                // starting at offset 300.
                var cameraInstanceCount = accumulateInstances[i + 1] - accumulateInstances[i];

                this.Effect.Parameters["GatherToCameraSpace"].SetValue(matrix);
                this.Effect.Parameters[ResourceStrings4.GetString(-194608818)].SetValue(cameraInstanceCount);
                this.Effect.Parameters["CameraOffset"].SetValue(accumulateInstances[i]);

                int instanceDispatchGroupingCount2 = (int)Math.Ceiling(cameraInstanceCount / (float)blockSize);

                // A camera with no points gets no dispatch.
                if (instanceDispatchGroupingCount2 > 0)
                {
                    GraphicsDeviceExtensions.ApplyComputeAndDispatch(this.Effect, instanceDispatchGroupingCount2);
                }
            }

            return;
        }

        // Reached only when the mode is neither enum value.
        throw new ApplicationException("Incorrectly specified number of views rendered through Compute");
    }

    /// <summary>
    /// Same rebuild check as Render, but with a caller-given size and tile size. It renders no
    /// cameras and only binds the buffers and parameters. The instances come later through
    /// UpdateInstances.
    /// </summary>
    public void RenderCached(int w, int h, List<Camera> cameras, int tileSize)
    {
        if (w != this._currentFrameWidth || h != this._currentFrameHeight || cameras.Count != this._currentCamerasCount)
        {
            this._cameras = cameras;
            this.ExtractInitialInformation(w, h, cameras.Count);
            this._currentFrameWidth = w;
            this._currentFrameHeight = h;
            this._currentCamerasCount = cameras.Count;
        }

        this.Effect.Parameters[ResourceStrings4.GetString(-194608870)].SetResource(this.InstanceBuffer);
        this.Effect.Parameters[ResourceStrings4.GetString(-194525172)].SetResource(this._colorRenderer.GetPointBuffer());
        this.Effect.Parameters[ResourceStrings4.GetString(-194608854)].SetValue(new Vector4(this._color.ToVector3(), GetOpacity()));

        float scale = CameraOverlayRenderer2.IsSupported ? 1f / (2 * tileSize) : 1f;
        this.Effect.Parameters[ResourceStrings4.GetString(-194633708)].SetValue(scale);

        // Set last; if the mode really changes, the world matrix is reset.
        ColorRendererOverlayMode = RenderMode.PerCamera;
    }

    /// <summary>
    /// Uploads caller-provided points into the overlay renderer's point buffer, then dispatches for
    /// the current mode. A zero count returns before the upload and leaves the buffer untouched.
    /// </summary>
    public void UpdateInstances(Vector4[] instanceData, uint numInstances, uint[] accumulateInstances)
    {
        this._numInstances = numInstances;

        if (this._numInstances == 0)
        {
            return;
        }

        this._colorRenderer.GetPointBuffer().SetData(instanceData, 0, 0, 0, SetDataOptions.NoOverwrite);

        InitializeInstancingIndices(numInstances, accumulateInstances);
    }

    public override void Prepare(Scene2 scene)
    {
        if (this._numInstances > 0)
        {
            // Drawing happens here, from the buffer the compute pass filled.
            DrawInstances(scene, this.InstanceBuffer, (Int32)this._numInstances, false);
        }
    }

    /// <summary>
    /// Intentionally empty; all drawing is done in Prepare.
    /// </summary>
    public override void Render(Scene2 scene)
    {
    }

    protected override void ReleaseResources()
    {
        // Per-camera resources go first, then the effect, then the base class resources.
        DisposeAllResources();
        DisposableHelper.SafeDispose((object)this.Effect);
        base.ReleaseResources();
    }

    protected override VertexPositionNormalColorTexture[] CreateVertices()
    {
        // The size is 0.012 with support and 1 without. SinglePass uses a sphere in _color built
        // with a third argument of 16, and PerCamera uses a cube.
        float size = CameraOverlayRenderer2.IsSupported ? 0.012f : 1f;

        switch (ColorRendererOverlayMode)
        {
            case RenderMode.SinglePass:
                return SphereMesh.CreateSphereVertices(this._color, size, 16);
            case RenderMode.PerCamera:
                return CubeMeshBuilder.CreateCubeVertices(size);
        }

        throw new ApplicationException("Incorrectly specified number of views rendered through Compute");
    }
}
