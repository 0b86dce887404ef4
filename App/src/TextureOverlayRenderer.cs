/*
 * Composites a colour image, a background and an optional colourized depth image into an overlay
 * drawn as a grid of one quad per pixel. ApplyDefaults must run first: it loads the composite
 * effect and caches the parameter handles that every later call writes. SetSources stores the
 * inputs, rebuilds the size-dependent buffers and effects when the image size changes, and then
 * calls SetEffectParameters. That method picks the technique, renders the intermediate textures
 * and binds them. The three flag setters call it again when a flag changes. Prepare issues the
 * draw calls, and both Render overloads do nothing.
 */
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using evveTix.Optics;
using velveMex;
using cytaRia;

public sealed partial class TextureOverlayRenderer : RenderableBase
{
    bool _disparityTextureMustBeShown;
    bool _hideBackground;
    bool _recalculateDisparity;
    Camera _camera;
    Texture2DBase _colorTexture;
    Texture2D _backgroundTexture;
    Texture2DBase _depthTexture;
    IDepthToColorApproximation _depthToColorApproximation;
    IDepthToCameraSpaceTable _depthToCameraSpaceTable;

    ContentManager _contentManager;
    /// <summary>
    /// Texture bound as the foreground; null suppresses drawing in Prepare.
    /// </summary>
    Texture2DBase _outputColorTexture;
    /// <summary>
    /// Camera-space rendering of the output colour texture, bound to the background texture
    /// parameter.
    /// </summary>
    Texture2DBase _outputDisparityTexture;
    /// <summary>
    /// Colourized depth; non-null only when the blend flag is set and depth and colour are both
    /// available.
    /// </summary>
    Texture2DBase _disparityTexture;

    VertexInputLayout _vertexLayout;
    Buffer<VertexPositionTexture> _vertexBuffer;
    int _verticesCount;
    Buffer<uint> _indexBuffer;
    int _indicesCount;
    int _renderPass;
    Effect _compositeEffect;
    EffectParameter _texelSizeX;
    EffectParameter _texelSizeY;
    EffectParameter _cameraPosition;
    EffectParameter _opacity;
    EffectParameter _viewProjection;
    EffectParameter _foregroundTexture;
    EffectParameter _backgroundTextureParameter;
    EffectParameter _disparityTextureParameter;
    EffectParameter _hasDisparityParameter;

    CameraTextureEffect _cameraTextureEffect;
    CameraSpaceEffect _cameraSpaceEffect;
    ColorizedDepthEffect _colorizedDepthEffect;

    /// <summary>
    /// Size of the current grid and effects, taken from the colour texture or else the background;
    /// 0 until the first sized source arrives.
    /// </summary>
    int _outputHeight;
    int _outputWidth;

    /// <summary>
    /// Reports _hideBackground; when set, SetEffectParameters outputs the background texture in
    /// place of the colour image.
    /// </summary>
    public bool IsDepthEnabled()
    {
        return _hideBackground;
    }
    /// <summary>
    /// Re-renders only on an actual change, because SetEffectParameters runs GPU passes; it throws
    /// if called before ApplyDefaults.
    /// </summary>
    public void SetDepthEnabled(bool v)
    {
        if (_hideBackground != v)
        {
            _hideBackground = v;
            SetEffectParameters();
        }
    }

    /// <summary>
    /// Reports _recalculateDisparity, which enables the branch that renders the colour image
    /// through the camera onto the background.
    /// </summary>
    public bool IsColorEnabled()
    {
        return _recalculateDisparity;
    }
    public void SetColorEnabled(bool v)
    {
        if (_recalculateDisparity != v)
        {
            _recalculateDisparity = v;
            SetEffectParameters();
        }
    }

    /// <summary>
    /// Reports _disparityTextureMustBeShown, which enables the colourized depth texture.
    /// </summary>
    public bool IsBlendEnabled()
    {
        return _disparityTextureMustBeShown;
    }
    public void SetBlendEnabled(bool v)
    {
        if (_disparityTextureMustBeShown != v)
        {
            _disparityTextureMustBeShown = v;
            SetEffectParameters();
        }
    }

    public void SetSources(Texture2DBase colorTexture, Texture2D backgroundTexture, Camera camera, Texture2DBase depthTexture, IDepthToColorApproximation depthToColorApproximation, IDepthToCameraSpaceTable depthToCameraSpaceTable)
    {
        this._colorTexture = colorTexture;
        this._backgroundTexture = backgroundTexture;
        _camera = camera;
        _depthTexture = depthTexture;
        _depthToColorApproximation = depthToColorApproximation;
        _depthToCameraSpaceTable = depthToCameraSpaceTable;

        // When neither image is given, the previous output size and grid are kept.
        if (colorTexture != null || backgroundTexture != null)
        {
            var width = colorTexture != null ? colorTexture.Width : backgroundTexture.Width;
            var height = colorTexture != null ? colorTexture.Height : backgroundTexture.Height;
            if (width != _outputWidth || height != _outputHeight)
            {
                InitOutputs(width, height);

                _outputWidth = width;
                _outputHeight = height;
            }
        }

        if (depthTexture != null)
        {
            // The colourized depth effect must match the output size; a mismatched one is disposed
            // before it is replaced.
            if (_colorizedDepthEffect == null || _colorizedDepthEffect.GetWidth() != _outputWidth || _colorizedDepthEffect.GetHeight() != _outputHeight)
            {
                if (_colorizedDepthEffect != null)
                    _colorizedDepthEffect.Dispose();
                _colorizedDepthEffect = new ColorizedDepthEffect(_contentManager, PixelFormats2.Rgba32Float, _outputWidth, _outputHeight);
            }
        }

        // The table reaches the camera-space effect only once InitOutputs has created it.
        if (depthToCameraSpaceTable != null && _cameraSpaceEffect != null)
            _cameraSpaceEffect.UpdateDepthTable(depthToCameraSpaceTable);

        SetEffectParameters();
    }

    void SetEffectParameters()
    {
        // Starts from the default technique; only the camera-texture branch below switches to the
        // other one.
        _compositeEffect.CurrentTechnique = _compositeEffect.Techniques[ResourceStrings4.GetString(-194608308)];
        // Precedence: the background flag wins, then the camera rendering (which needs colour,
        // background and the colour flag), and otherwise the raw colour image.
        if (IsDepthEnabled())
        {
            _outputColorTexture = _backgroundTexture;
        }
        else
            if (_colorTexture != null && _backgroundTexture != null && IsColorEnabled())
            {
                _outputColorTexture = _cameraTextureEffect.RenderWithCamera(_colorTexture, _backgroundTexture, _camera);
                _compositeEffect.CurrentTechnique = _compositeEffect.Techniques[ResourceStrings4.GetString(-194608304)];
            }
            else
            {
                _outputColorTexture = _colorTexture;
            }

        _outputDisparityTexture = _outputColorTexture != null && _camera != null
          ? _cameraSpaceEffect.RenderCamera(_outputColorTexture, _camera)
          : null;

        _disparityTexture = _disparityTextureMustBeShown && _depthTexture != null && _outputColorTexture != null
          ? _colorizedDepthEffect.Colorize(_outputColorTexture, _depthTexture, _depthToColorApproximation)
          : null;

        var hasDisparity = _disparityTexture != null;
        if (_camera != null)
        {
            // The texel step shrinks to 0.8 of a pixel without disparity. For a camera 640 wide
            // that gives 0.8/640 = 0.00125, against 1/640 = 0.0015625 with disparity. Without a
            // camera, the previous values stay bound.
            var texelSizeW = hasDisparity ? 1.0 : 0.8;
            var texelSizeX = (float)(texelSizeW / _camera.ResolutionWidth);
            var texelSizeY = (float)(texelSizeW / _camera.ResolutionHeight);

            _texelSizeX.SetValue(texelSizeX);
            _texelSizeY.SetValue(texelSizeY);
            _cameraPosition.SetValue(_camera.Position);
        }

        // Null textures are bound as well, so stale resources from an earlier call are cleared.
        _foregroundTexture.SetResource(_outputColorTexture);
        _backgroundTextureParameter.SetResource(_outputDisparityTexture);
        _disparityTextureParameter.SetResource(_disparityTexture);
        _hasDisparityParameter.SetValue(hasDisparity);
    }

    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);
        _contentManager = scene.Content;

        _compositeEffect = GraphicsExtensions.LoadEffect(_contentManager, ResourceStrings4.GetString(-194608260));
        // The same scale and threshold that the depth conversion uses, given once to the shader.
        _compositeEffect.Parameters[ResourceStrings4.GetString(-194524943)].SetValue(TextureShiftWriter.DefaultScale);
        _compositeEffect.Parameters[ResourceStrings4.GetString(-194524392)].SetValue(TextureShiftWriter.DefaultThreshold());
        // The first two samplers use point filtering and the third linear filtering, all clamped
        // at the edges.
        _compositeEffect.Parameters[ResourceStrings4.GetString(-194524968)].SetResource(_compositeEffect.GraphicsDevice.SamplerStates.PointClamp);
        _compositeEffect.Parameters[ResourceStrings4.GetString(-194608251)].SetResource(_compositeEffect.GraphicsDevice.SamplerStates.PointClamp);
        _compositeEffect.Parameters[ResourceStrings4.GetString(-194608215)].SetResource(_compositeEffect.GraphicsDevice.SamplerStates.LinearClamp);

        // Handles are cached so later updates skip the name lookup.
        _texelSizeX = _compositeEffect.Parameters[ResourceStrings4.GetString(-194608196)];
        _texelSizeY = _compositeEffect.Parameters[ResourceStrings4.GetString(-194608191)];
        _cameraPosition = _compositeEffect.Parameters[ResourceStrings4.GetString(-194524346)];
        _opacity = _compositeEffect.Parameters[ResourceStrings4.GetString(-194608169)];
        _viewProjection = _compositeEffect.Parameters[ResourceStrings4.GetString(-194608157)];
        _hasDisparityParameter = _compositeEffect.Parameters[ResourceStrings4.GetString(-194608627)];
        _foregroundTexture = _compositeEffect.Parameters[ResourceStrings4.GetString(-194526079)];
        _backgroundTextureParameter = _compositeEffect.Parameters[ResourceStrings4.GetString(-194608612)];
        _disparityTextureParameter = _compositeEffect.Parameters[ResourceStrings4.GetString(-194526082)];
    }

    protected override void ReleaseResources()
    {
        // Size-dependent resources are released separately, through DisposeOutputs.
        DisposableHelper.SafeDispose(new object[] { _compositeEffect, _colorizedDepthEffect });

        DisposeOutputs();
        base.ReleaseResources();
    }

    /// <summary>
    /// Rebuilds what depends on the image size: the grid with one quad per pixel and the passes
    /// that map the colour image into the camera and into camera space.
    /// </summary>
    void InitOutputs(int width, int height)
    {
        DisposeOutputs();
        VertexPositionTexture[] vertices;
        uint[] indices;
        BuildGridGeometry(width, height, out vertices, out indices);
        var device = _compositeEffect.GraphicsDevice;
        _vertexBuffer = Buffer.Vertex.New(device, vertices);
        _indexBuffer = Buffer.Index.New(device, indices);
        // Texture coordinate offset 12 is the byte size of the preceding Vector3 position (3
        // floats × 4 bytes).
        _vertexLayout = VertexInputLayout.New(0, VertexElement.Position<Vector3>(0, 0), VertexElement.TextureCoordinate<Vector2>(0, 12));
        _verticesCount = vertices.Length;
        _indicesCount = indices.Length;
        _cameraTextureEffect = new CameraTextureEffect(_contentManager, PixelFormats2.Rgba32Float, width, height);
        _cameraSpaceEffect = new CameraSpaceEffect(_contentManager, width, height);
    }

    void DisposeOutputs()
    {
        DisposableHelper.SafeDispose(new object[] { _vertexBuffer, _indexBuffer, _cameraTextureEffect, _cameraSpaceEffect });
    }

    protected static void BuildGridGeometry(int width, int height, out VertexPositionTexture[] vertices, out uint[] indices)
    {
        // Four vertices and six indices per pixel; for example 2×1 pixels gives 8 vertices and 12
        // indices.
        vertices = new VertexPositionTexture[width * height * 4];
        indices = new uint[width * height * 6];

        // Build the points of our rectangle (two triangles)
        int maxI = width, maxJ = height;
        uint vpos = 0; int ixpos = 0;
        for (float j = 0.0f; j < maxJ; ++j)
        {
            for (float i = 0.0f; i < maxI; ++i)
            {
                // All four corners share the pixel's texel coordinate and every quad has the same
                // −1..+1 corners, so only the texture coordinate tells one pixel's quad from
                // another.
                var u = RenderPass.ToTexelCoord((int)i, maxI);
                var v = RenderPass.ToTexelCoord((int)j, maxJ);
                vertices[vpos].Position = new Vector3(-1f, -1f, 0f);
                vertices[vpos].TextureCoordinate.X = u;
                vertices[vpos].TextureCoordinate.Y = v;
                vpos++;
                vertices[vpos].Position = new Vector3(+1f, -1f, 0f);
                vertices[vpos].TextureCoordinate.X = u;
                vertices[vpos].TextureCoordinate.Y = v;
                vpos++;
                vertices[vpos].Position = new Vector3(+1f, +1f, 0f);
                vertices[vpos].TextureCoordinate.X = u;
                vertices[vpos].TextureCoordinate.Y = v;
                vpos++;
                vertices[vpos].Position = new Vector3(-1f, +1f, 0f);
                vertices[vpos].TextureCoordinate.X = u;
                vertices[vpos].TextureCoordinate.Y = v;
                vpos++;
                // Two triangles per quad, corners (0,1,2) and (2,3,0); the second quad of the 2×1
                // example uses 4,5,6,6,7,4.
                indices[ixpos++] = vpos - 4;
                indices[ixpos++] = vpos - 3;
                indices[ixpos++] = vpos - 2;
                indices[ixpos++] = vpos - 2;
                indices[ixpos++] = vpos - 1;
                indices[ixpos++] = vpos - 4;
            }
        }
    }

    /// <summary>
    /// Drawing happens in Prepare; both Render overloads are intentionally empty.
    /// </summary>
    public override void Render(Scene2 scene)
    { }

    public override void Render(Scene2 scene, Vector4 viewport)
    { }

    public override void Prepare(Scene2 scene)
    {
        // Nothing is drawn without a foreground texture or at zero opacity.
        if (_outputColorTexture != null && GetOpacity() > 0f)
        {
            _opacity.SetValue(GetOpacity());
            _viewProjection.SetValue(scene.View * scene.Projection);

            // Non-premultiplied blending lets the opacity parameter fade the overlay over the
            // scene.
            scene.GraphicsDevice.SetBlendState(scene.GraphicsDevice.BlendStates.NonPremultiplied);
            scene.GraphicsDevice.SetRasterizerState(RasterizerState);
            scene.GraphicsDevice.SetDepthStencilState(scene.GraphicsDevice.DepthStencilStates.Default, 0);

            // True selects 32-bit indices, matching the uint index buffer.
            scene.GraphicsDevice.SetIndexBuffer(_indexBuffer, true, 0);
            scene.GraphicsDevice.SetVertexBuffer(_vertexBuffer, 0);
            scene.GraphicsDevice.SetVertexInputLayout(_vertexLayout);

            // Every pass of the technique chosen in SetEffectParameters draws the full grid.
            for (int i = 0; i < _compositeEffect.CurrentTechnique.Passes.Count; i++)
            {
                _compositeEffect.CurrentTechnique.Passes[i].Apply();
                scene.GraphicsDevice.DrawIndexed(PrimitiveType.TriangleList,
                    _indicesCount, 0, 0);
                _compositeEffect.CurrentTechnique.Passes[i].UnApply(false);
            }

            // Unbinds the grid so later renderables do not inherit it.
            scene.GraphicsDevice.ResetVertexBuffers();
        }
    }
}
