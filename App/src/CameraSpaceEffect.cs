/*
 * Converts between the imaging library's bitmap formats and WPF pixel formats, and runs a GPU pass
 * that renders a source texture and a camera pose into a four-channel float target. The pass keeps
 * a per-pixel table of two values from an IDepthToCameraSpaceTable in a dynamic texture and
 * reuploads it only when a different table object arrives. RenderCamera builds a default table
 * from the camera's resolution and fields of view on first use. It then binds the source texture,
 * position, direction and normalised up and right vectors before applying the effect.
 */
using System;
using System.Collections.Generic;

using velveMex;

using cytaRia.Imaging;

using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

internal static class BitmapFormatMap
{
    /// <summary>
    /// Forward map; each WPF format appears once, so the reverse map built below is a full inverse
    /// over these four entries.
    /// </summary>
    private static readonly Dictionary<BitmapFormat, System.Windows.Media.PixelFormat> _toWPF = new()
    {
        { BitmapFormat.Gray8, System.Windows.Media.PixelFormats.Gray8 },
        { BitmapFormat.Bgr24, System.Windows.Media.PixelFormats.Bgr24 },
        { BitmapFormat.Bgr32, System.Windows.Media.PixelFormats.Bgr32 },
        { BitmapFormat.Rgb24, System.Windows.Media.PixelFormats.Rgb24 },
    };
    private static readonly Dictionary<System.Windows.Media.PixelFormat, BitmapFormat> _fromWPF;
    /// <summary>
    /// Runs after the field initializer above, so _toWPF is already filled when it is inverted.
    /// </summary>
    static BitmapFormatMap()
    {
        _fromWPF = new Dictionary<System.Windows.Media.PixelFormat, BitmapFormat>();
        foreach (var key in _toWPF.Keys)
        {
            _fromWPF[_toWPF[key]] = key;
        }
    }
    /// <summary>
    /// Formats outside the four mapped ones throw NotSupportedException instead of returning a
    /// default.
    /// </summary>
    public static System.Windows.Media.PixelFormat ToPixelFormat(this BitmapFormat f)
    {
        return !_toWPF.TryGetValue(f, out var value) ? throw new NotSupportedException("Unsupported BitmapFormat " + f.ToString()) : value;
    }
    public static BitmapFormat ToBitmapFormat(this System.Windows.Media.PixelFormat f) =>
        !_fromWPF.TryGetValue(f, out BitmapFormat value) ? throw new NotSupportedException("Unsupported PixelFormate " + f.ToString()) : value;
}
public sealed class CameraSpaceEffect : RenderPass
{
    protected EffectParameter SourceTextureParam;
    protected EffectParameter DepthTextureParam;
    protected EffectParameter PositionParam;
    protected EffectParameter DirectionParam;
    protected EffectParameter UpParam;
    protected EffectParameter RightParam;

    private Texture2DBase? _depthUVTable;
    IDepthToCameraSpaceTable? _dUVTable_used;
    /// <summary>
    /// Effect parameters are looked up by name once; the foreground limits and both sampler slots
    /// are set here once.
    /// </summary>
    public CameraSpaceEffect(ContentManager contentManager, int width, int height) : base(
        contentManager, "Compute_equirectangular_uv", PixelFormats2.Rgba32Float, width, height)
    {
        SourceTextureParam = this.effect.Parameters["LeftMapUVs"];
        DepthTextureParam = this.effect.Parameters["TableDepthToCamera"];
        PositionParam = this.effect.Parameters["CameraPosition"];
        DirectionParam = this.effect.Parameters["CameraForward"];
        UpParam = this.effect.Parameters["CameraUp"];
        RightParam = this.effect.Parameters["CameraRight"];
        this.effect.Parameters["MinForeground"].SetValue(TextureShiftWriter.DefaultScale);
        this.effect.Parameters["MaxForeground"].SetValue(TextureShiftWriter.DefaultThreshold());
        this.effect.Parameters["InvalidIR"].SetResource(this.device.SamplerStates.PointWrap);
        this.effect.Parameters["IRBilinear"].SetResource(this.device.SamplerStates.PointWrap);
    }

    public override void Dispose()
    {
        cytaRia.DisposableHelper.SafeDispose(_depthUVTable);
        base.Dispose();
    }

    /// <summary>
    /// Reuploads only when a different table object is passed or no texture exists yet. The
    /// comparison is by reference, so changes made inside the same table object are not picked up.
    /// The texture is allocated once at the pass size and reused.
    /// </summary>
    public void UpdateDepthTable(velveMex.IDepthToCameraSpaceTable dataToCamera)
    {
        if (dataToCamera != _dUVTable_used || _depthUVTable == null)
        {
            this._depthUVTable ??= GraphicsExtensions.CreateTextureArray(
                    this.device, this.bounds.Width, this.bounds.Height, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
            // Four floats per texel: table entry i fills data[4i] and data[4i+1] and leaves the
            // other two zero, so the table may hold at most width × height entries. A null table
            // uploads all zeros.
            float[] data = new float[this.bounds.Width * this.bounds.Height * 4];
            if (dataToCamera != null)
            {
                var array = dataToCamera.AsArray;
                int j = 0;
                for (int i = 0; i < array.Length; i++)
                {
                    zalleLixMath.Vector2d v = array[i];
                    data[j++] = (float)v.X;
                    data[j++] = (float)v.Y;
                    j += 2;
                }
            }
            this._depthUVTable.SetData(data);
            this.DepthTextureParam.SetResource(this._depthUVTable);
            this._dUVTable_used = dataToCamera;
        }
    }
    /// <summary>
    /// The default table is built only while no texture exists, so later cameras reuse the first
    /// table even if their resolution or fields of view differ.
    /// </summary>
    public Texture2DBase RenderCamera(Texture2DBase s, evveTix.Optics.Camera v)
    {
        if (this._depthUVTable == null)
        {
            this.UpdateDepthTable(new velveMex.DepthToCameraSpaceTable(v.ResolutionWidth, v.ResolutionHeight, v.HorizontalFieldOfViewInDegrees, v.VerticalFieldOfViewInDegrees));
        }
        this.SourceTextureParam.SetResource(s);
        this.PositionParam.SetValue(v.Position);
        var df = v.Direction;
        var fu = v.Up;
        fu.Normalize();
        // Right is the cross product of the direction and the normalised up vector, then
        // normalised; the direction itself is passed as given.
        var df1 = SharpDX.Vector3.Cross(df, fu);
        df1.Normalize();
        this.DirectionParam.SetValue(df);
        this.UpParam.SetValue(fu);
        this.RightParam.SetValue(df1);

        // Opaque blending makes the pass overwrite the target rather than mix with it.
        this.device.SetBlendState(this.device.BlendStates.Opaque);
        return Apply6();
    }
}
