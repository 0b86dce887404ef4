using velveMex;
using cytaRia;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using PixelFormat = SharpDX.Toolkit.Graphics.PixelFormat;
using Texture2DBase = SharpDX.Toolkit.Graphics.Texture2DBase;
using ResourceUsage = SharpDX.Direct3D11.ResourceUsage;

/// <summary>
/// Maps the depth image onto the color camera image using the depth-to-color approximation
/// and the depth correction shifts table
/// </summary>
public sealed class ColorizedDepthEffect : RenderPass
{
    #region fields
    /// <summary> Sets the depth image </summary>
    protected EffectParameter _depthImage;

    /// <summary> Sets the color image </summary>
    protected EffectParameter _colorImage;

    /// <summary> Sets the factor to calculate the depth from device output</summary>
    protected EffectParameter _depthCoefficient;

    /// <summary> Sets the factor to calculate the device horizontal coordinate</summary>
    protected EffectParameter HorizontalCoefficientsParameter;

    /// <summary> Sets the factor to calculate the device vertical coordinate</summary>
    protected EffectParameter VerticalCoefficientsParameter;

    /// <summary> Sets the depth correction shifts table </summary>
    protected EffectParameter ShiftsTextureParameter;

    /// <summary> Sets the video rotation </summary>
    protected EffectParameter _rotationParam;

    private Texture2DBase _depthCorrectionShifts;
    private IDepthCorrectionShiftsTable _depthShifts;
    private DepthToColorMapper _depthShiftsHelper;

    #endregion fields

    public ColorizedDepthEffect(ContentManager content, PixelFormat targetFormat, int width, int height) :
        base(content, ResourceStrings4.GetString(-194526113), targetFormat, width, height)
    {
        _colorImage = effect.Parameters[ResourceStrings4.GetString(-194526082)];
        _depthImage = effect.Parameters[ResourceStrings4.GetString(-194526079)];
        ShiftsTextureParameter = effect.Parameters[ResourceStrings4.GetString(-194526060)];
        _depthCoefficient = effect.Parameters[ResourceStrings4.GetString(-194526004)];

        HorizontalCoefficientsParameter = effect.Parameters[ResourceStrings4.GetString(-194525987)];
        VerticalCoefficientsParameter = effect.Parameters[ResourceStrings4.GetString(-194525981)];
        _rotationParam = effect.Parameters[ResourceStrings4.GetString(-194525961)];

        effect.Parameters[ResourceStrings4.GetString(-194524943)].SetValue(TextureShiftWriter.DefaultScale);
        effect.Parameters[ResourceStrings4.GetString(-194524392)].SetValue(TextureShiftWriter.DefaultThreshold());

        UpdateShiftsTable(null);

        _depthShiftsHelper = new DepthToColorMapper();
    }

    #region IDisposable implementation
    /// <summary>
    /// Releases all unmanaged resources used by this instance.
    /// </summary>
    public override void Dispose()
    {
        DisposableHelper.SafeDispose(_depthCorrectionShifts);
        DisposableHelper.SafeDispose(_depthShiftsHelper);
        base.Dispose();
    }
    #endregion IDisposable implementation

    #region public API

    public void UpdateShiftsTable(IDepthCorrectionShiftsTable table)
    {
        if ((table != _depthShifts) || _depthCorrectionShifts == null)
        {
            if (_depthCorrectionShifts == null)
            {
                // Create the shifts texture
                _depthCorrectionShifts = GraphicsExtensions.CreateTextureArray(
                    device,
                    bounds.Width,
                    bounds.Height,
                    PixelFormats2.Rgba32Float,
                    TextureFlags.ShaderResource,
                    1, ResourceUsage.Dynamic);
            }
            TextureShiftWriter.FillShiftTexture(_depthCorrectionShifts, table);
            ShiftsTextureParameter.SetResource(_depthCorrectionShifts);
            _depthShifts = table;
        }
    }
    public Texture2DBase Colorize(Texture2DBase depthImage, Texture2DBase colorImage, IDepthToColorApproximation depthToColorApproximation)
    {
        _depthShiftsHelper.MapDepthToColor(depthImage, ref colorImage, ref depthToColorApproximation);

        _depthImage.SetResource(depthImage);
        _colorImage.SetResource(colorImage);

        _depthCoefficient.SetValue((float) depthToColorApproximation.DepthCoefficient);

        HorizontalCoefficientsParameter.SetValue(new Vector3(
            (float)depthToColorApproximation.HorizontalXCoefficient, 
            (float)depthToColorApproximation.HorizontalYCoefficient, 
            (float)depthToColorApproximation.HorizontalOffset));

        VerticalCoefficientsParameter.SetValue(new Vector3(
            (float)depthToColorApproximation.VerticalXCoefficient,
            (float)depthToColorApproximation.VerticalYCoefficient,
            (float)depthToColorApproximation.VerticalOffset));

        _rotationParam.SetValue((float) (depthToColorApproximation?.CoordinatesRotator?.Rotation ?? default(VideoRotation)));
        device.SetBlendState(device.BlendStates.Opaque);
        return Apply6();
    }
    #endregion public API

}
