using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.Toolkit.Graphics;

using cytaRia;
using evveTix.CharacterAnimation;
using evveTix.Skinning;

public sealed class CharacterRenderer2 : IDisposable
{
    private readonly SkinnedCharacter _surface;
    private readonly SkinnedCharacter _cameraCharacter;
    private readonly Effect _effect;
    private readonly BatchRenderingEffectParams _effectParams;
    private readonly GraphicsDevice _graphics;
    private Matrix _viewMatrix;
    private Matrix _projMatrix;
    public readonly ActorColorScheme Appearance;
    private bool _highlighted;
    private bool _xorBlend;
    private bool _fullPrecision;
    private bool _depthOnly;
    private bool _simpleDepth;
    private readonly VertexData[] _vertexData;
    private readonly SkinnedVertex[] _vertices;
    private readonly Buffer<SkinnedVertex> _positions;
    private readonly ushort[] _indexData;
    private readonly ushort[] _batchIndexData;
    private readonly Buffer<ushort> _indices;
    private readonly VertexInputLayout _layout;
    private readonly int _resX;
    private readonly int _resY;
    private readonly int _gridSize;
    private readonly Vector2[] _uvs;
    private readonly Texture2D _uvTexture;
    private readonly Vector4[] _colors;
    private readonly Texture2D _colorTexture;
    private Texture2DBase _animatedTexture;
    private readonly Character3D _character;
    private readonly bool _hasTexture;
    private readonly BatchSkinningFilter _batchFilter;
    private readonly SkinDeformationRenderer _resizer;
    private readonly PaletteEncoder _proceduralTexture;
    private readonly int _batchCount;

    [StructLayout(LayoutKind.Explicit)]
    private struct SkinnedVertex
    {
        [FieldOffset(0)]
        public Vector3 Position;

        [FieldOffset(12)]
        public Vector2 TexCoord;

        public static VertexElement[] VertexElements = new[] {
            VertexElement.TextureCoordinate<Vector3>(0, 0),
            VertexElement.TextureCoordinate<Vector2>(1, 12)
        };

        public static int GetSizeInBytes() => System.Runtime.InteropServices.Marshal.SizeOf(typeof(SkinnedVertex));
    }

    public float GetAlpha() => _effectParams.Alpha.Value;

    public void SetAlpha(float value) => _effectParams.Alpha.Value = value;

    public float GetSaturation() => _effectParams.Saturation.Value;

    public void SetSaturation(float value) => _effectParams.Saturation.Value = value;

    public Vector3 GetLightPosition() => _effectParams.LightPosition.Value;

    public void SetLightPosition(Vector3 value) => _effectParams.LightPosition.Value = value;

    public float GetAmbientLight() => _effectParams.AmbientLightColor.Value.ToVector4().X;

    public void SetAmbientLight(float value)
    {
        _effectParams.AmbientLightColor.Value = new Color(new Vector4(value, value, value, 1F));
        float _diffuse = 1 - value;
        _effectParams.DiffuseLightColor.Value = new Color(new Vector4(_diffuse, _diffuse, _diffuse, 1F));
    }

    public Texture2DBase Background
    {
        get => _effectParams.BackgroundTexture.Value;
        set => _effectParams.BackgroundTexture.Value = value;
    }

    public Texture2DBase Foreground
    {
        get => _effectParams.ForegroundTexture.Value;
        set => _effectParams.ForegroundTexture.Value = value;
    }

    public Texture2DBase GetOtherCharactersTexture() => _effectParams.OtherCharactersTexture.Value;

    public void SetOtherCharactersTexture(Texture2DBase value) => _effectParams.OtherCharactersTexture.Value = value;

    public bool GetHighlighted() => _highlighted;

    public void SetHighlighted(bool value)
    {
        _highlighted = value;
        UpdateCurrentTechnique();
    }

    public bool GetXorBlend() => _xorBlend;

    public void SetXorBlend(bool value)
    {
        _xorBlend = value;
        UpdateCurrentTechnique();
    }

    public bool GetFullPrecision() => _fullPrecision;

    public void SetFullPrecision(bool value)
    {
        _fullPrecision = value;
        UpdateCurrentTechnique();
    }

    public bool GetDepthOnly() => _depthOnly;

    public void SetDepthOnly(bool value)
    {
        _depthOnly = value;
        UpdateCurrentTechnique();
    }

    public bool GetSimpleDepth() => _simpleDepth;

    public void SetSimpleDepth(bool value)
    {
        _simpleDepth = value;
        UpdateCurrentTechnique();
    }

    public Character3D GetCharacter() => _character;

    public Character3D GetReferenceCharacter() => _cameraCharacter.GetCharacter();

    public SkinningRenderer GetAbsPoseBatch() => _batchFilter.AbsPoseBatch;

    public RenderTarget2D GetPoseRenderTarget() => _batchFilter.GetTarget();

    public void Dispose()
    {
        DisposableHelper.SafeDispose(_positions, _indices, _proceduralTexture, _resizer, _batchFilter,
                _uvTexture, _colorTexture, _surface, _cameraCharacter, _effect);
    }

    private void UpdateCurrentTechnique()
    {
        if (_simpleDepth)
        {
            _effect.CurrentTechnique = _effectParams.SimpleZTechnique;
            _batchFilter.EnableNormals = false;
            return;
        }
        if (_xorBlend)
        {
            if (_depthOnly)
            {
                _effect.CurrentTechnique = _effectParams.XORTechniqueZ;
                _batchFilter.EnableNormals = false;
            }
            else if (_fullPrecision)
            {
                _effect.CurrentTechnique = _effectParams.XORTechnique_FP;
                _batchFilter.EnableNormals = true;
            }
            else
            {
                _effect.CurrentTechnique = _effectParams.XORTechnique;
                _batchFilter.EnableNormals = true;
            }
        }
        else
        {
            _effect.CurrentTechnique = _depthOnly ? _effectParams.MainTechniqueZ : _effectParams.MainTechnique;
            _batchFilter.EnableNormals = !_depthOnly;
        }
    }

    public void ApplyPoseTransform(PoseStore[] poses)
    {
        _batchFilter.Transform(poses);
        _effectParams.PositionsTexture.Value = _batchFilter.GetTarget();
        _effectParams.NormalsTexture.Value = _batchFilter.GetTransformedNormals();
    }

    public void SetUVShiftTexture(Texture2DBase shift)
    {
        _effectParams.UVShiftTexture.Value = shift;
    }

    public void BeginFrame(Matrix viewMatrix, Matrix projMatrix, Vector3 cameraPosition,
                Vector3 cameraDirection)
    {
        BeginFrame(viewMatrix, projMatrix, cameraPosition, cameraDirection, 0, 1);
    }

    public void BeginFrame(Matrix viewMatrix, Matrix projMatrix, Vector3 cameraPosition,
                Vector3 cameraDirection, int coordX, int coordY)
    {
        _viewMatrix = viewMatrix;
        _projMatrix = projMatrix;
        _effectParams.ViewProjection.Value = viewMatrix * projMatrix;
        _effectParams.CameraPosition.Value = cameraPosition;
        _effectParams.CameraDirection.Value = cameraDirection;
        _effectParams.CameraCoord.Value = RenderPass.ToTexelCoord(coordX, coordY);
        _effectParams.DiffuseTexture.Value = _animatedTexture;

        float scalex = _graphics.Viewport.Width / _resX;
        float scaley = _graphics.Viewport.Height / _resY;
        var clip = new Vector2(0.5F / scalex, 0.5F / scaley);
        _effectParams.LeftTopClip.Value = clip;
        _effectParams.RightBottomClip.Value = Vector2.One - clip;
        _effect.CurrentTechnique.Passes[0].Apply();
        _graphics.SetVertexInputLayout(_layout);
        _graphics.SetIndexBuffer(_indices, false, 0);
        _graphics.SetVertexBuffer(_positions, 0);
    }

    public void UpdateCamera(Matrix viewMatrix, Matrix projMatrix, Vector3 cameraPosition,
                Vector3 cameraDirection, int coordX, int coordY)
    {
        _effectParams.ViewProjection.Value = viewMatrix * projMatrix;
        _effectParams.CameraPosition.Value = cameraPosition;
        _effectParams.CameraDirection.Value = cameraDirection;
        _effectParams.CameraCoord.Value = RenderPass.ToTexelCoord(coordX, coordY);
        _effect.CurrentTechnique.Passes[0].Apply();
    }

    public void DrawBatches(int start, int length)
    {
        int batchCount = _batchCount;
        int totalBatchesToRender = (int)Math.Ceiling((double)length / batchCount);
        _effect.CurrentTechnique.Passes[0].Apply();
        for (int t = 0; t < totalBatchesToRender; t++)
        {
            int frame = start + batchCount * t;
            int framesToRender = Math.Min(batchCount, length - batchCount * t);
            if (framesToRender > 0)
            {
                _graphics.DrawIndexed(PrimitiveType.TriangleList, _surface.GetPrimitiveCount() * 3 * framesToRender,
                        0, _vertexData.Length * frame);
            }
        }
    }

    public void EndFrame()
    {
        _effect.CurrentTechnique.Passes[0].UnApply(false);
        _graphics.ResetVertexBuffers();
    }

    public void ApplyAppearance(ActorAppearance appearance)
    {
        Appearance.ApplyAppearance(appearance);
        ResetAnimatedCharacter(appearance);
        GetCharacter().CopyProportionsFromPartiallyCompatibleCharacter(GetReferenceCharacter());
        _animatedTexture = _proceduralTexture.ApplyPalette();
        _effectParams.DiffuseTexture.Value = _animatedTexture;
    }

    private void ResetAnimatedCharacter(ActorAppearance appearance)
    {
        ViewportF vp = _graphics.Viewport;
        _resizer.DrawCharacter(appearance);
        _batchFilter.UploadJointOffsets();
        _batchFilter.Set(_resizer.GetTarget(), _resizer.GetOutputTarget());
        _graphics.Viewport = vp;
    }
}
internal static class Vector3dExtensions
{
    public static Vector3 ToVector3(this zalleLixMath.Vector3d vector3)
    {
        return new Vector3((float)vector3.X, (float)vector3.Y, (float)vector3.Z);
    }
}
[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
internal sealed class ResourceStrings3
{
    private static ResourceManager resourceMan;
    private static CultureInfo _culture;

    internal static ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceMan, null))
        {
            ResourceManager temp = new ResourceManager(ResourceStrings4.GetString(-194706379), typeof(ResourceStrings3).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    internal static CultureInfo GetCulture()
    {
        return _culture;
    }

    internal static void SetCulture(CultureInfo value)
    {
        _culture = value;
    }
}
public sealed class InfoOverlay : RenderableBase
{
    private SpriteFont _fontHud;
    private readonly OverlayLabel[] _labels;

    public InfoOverlay()
    {
        this._labels = Enumerable.Range(0, 2).Select(t => new OverlayLabel()).ToArray();
    }

    public OverlayLabel GetTopLabel() => this._labels[0];

    public OverlayLabel GetBottomLabel() => this._labels[1];

    public override void ApplyDefaults(Scene2 device)
    {
        base.ApplyDefaults(device);
        _fontHud = GraphicsExtensions.LoadSpriteFont(device.Content, LookupKeys.TextureKeys.LookupKey11);
    }

    public override void Render(Scene2 device)
    {
    }

    public override void Prepare(Scene2 device)
    {
        var vp = device.GraphicsDevice.Viewport;

        if (this.GetTopLabel().GetVisible() && !string.IsNullOrWhiteSpace(this.GetTopLabel().GetText()))
        {
            var pos = new Vector2(10F, 10F);
            this.DrawLabel(device, pos, this.GetTopLabel().GetText(), this.GetTopLabel().GetColor());
        }

        if (this.GetBottomLabel().GetVisible() && !string.IsNullOrWhiteSpace(this.GetBottomLabel().GetText()))
        {
            var size = this._fontHud.MeasureString(this.GetBottomLabel().GetText());
            var pos = new Vector2(vp.Width - 10F - size.X, vp.Height - 10F - size.Y);
            this.DrawLabel(device, pos, this.GetBottomLabel().GetText(), this.GetBottomLabel().GetColor());
        }
    }

    private void DrawLabel(Scene2 device, Vector2 pos, string message, Color color)
    {
        ColorToColors(device, color, out var borders, out var contents);
        device.SpriteBatch.Begin(SpriteSortMode.Immediate, device.GraphicsDevice.BlendStates.AlphaBlend,
                device.GraphicsDevice.SamplerStates.Default, device.GraphicsDevice.DepthStencilStates.None,
                device.GraphicsDevice.RasterizerStates.CullNone, null);
        device.SpriteBatch.DrawString(this._fontHud, message, pos + Vector2.One, contents);
        device.SpriteBatch.DrawString(this._fontHud, message, pos, borders);
        device.SpriteBatch.End();
    }

    private static void ColorToColors(Scene2 device, Color color, out Color borders, out Color contents)
    {
        var viewport = device as CharacterViewport;

        var bg = (viewport == null) ? Color.Black : viewport.ViewportBackgroundColor;

        borders = (bg.GetBrightness() > 0.4)
                ? (Color)(0.7F * color.ToColor3() + 0.3F * Color.White.ToColor3())
                : color;

        contents = (borders.GetBrightness() > 0.4)
                ? (Color)(0.6F * borders.ToColor3() + 0.4F * Color.Black.ToColor3())
                : (Color)(0.6F * borders.ToColor3() + 0.4F * Color.White.ToColor3());
    }

    public sealed class OverlayLabel
    {
        private bool visible;
        private string text;
        private Color color;

        public OverlayLabel()
        {
            this.SetColor(ColorPalettes.OrangeRedAccent);
        }

        public bool GetVisible() => this.visible;

        public void SetVisible(bool value)
        {
            this.visible = value;
        }

        public string GetText() => this.text;

        public void SetText(string value)
        {
            this.text = value;
        }

        public Color GetColor() => this.color;

        public void SetColor(Color value)
        {
            this.color = value;
        }
    }
}
