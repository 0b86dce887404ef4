/*
 * Reads back one texel of a texture by rendering a shader into a 1×1 target with 32-bit float RGBA
 * channels, then copying that target to the CPU. The constructor looks up the shader's texture,
 * position and sampler parameters once and fixes the sampler. Each SamplePixel call binds the
 * texture and position, draws, and reads the single result through the same one-element buffer.
 */
#pragma warning disable 1591

public sealed class PixelSampleEffect : RenderPass
{
    private SharpDX.Toolkit.Graphics.EffectParameter textureParameter;
    private SharpDX.Toolkit.Graphics.EffectParameter positionParameter;
    private SharpDX.Toolkit.Graphics.EffectParameter samplerParameter;
    private readonly SharpDX.Vector4[] pixelBuffer;

    public PixelSampleEffect(SharpDX.Toolkit.Content.ContentManager content)
        : base(content, ResourceStrings4.GetString(-194526433), PixelFormats2.Rgba32Float, 1, 1)
    {
        // ピクセルシェーダに渡す変数を取得
        textureParameter = effect.Parameters[ResourceStrings4.GetString(-194523590)];
        positionParameter = effect.Parameters[ResourceStrings4.GetString(-194526430)];
        samplerParameter = effect.Parameters[ResourceStrings4.GetString(-194524245)];
        // サンプラステートを設定
        samplerParameter.SetResource(device.SamplerStates.PointClamp);
        pixelBuffer = new SharpDX.Vector4[1];
    }

    /// <summary>
    ///     指定した座標のピクセルデータを取得
    /// </summary>
    public SharpDX.Vector4 SamplePixel(SharpDX.Toolkit.Graphics.Texture2DBase texture, SharpDX.Vector2 position)
    {
        textureParameter.SetResource(texture);
        positionParameter.SetValue(position);
        // Opaque blending overwrites the target's texel, so nothing left from an earlier call
        // mixes into the result.
        device.SetBlendState(device.BlendStates.Opaque);
        // シェーダを適用して描画処理
        Apply6();
        // ピクセルデータを格納している領域から、配列の領域にデータをコピー
        GetTarget().GetData(pixelBuffer);
        SharpDX.Vector4 pixel = pixelBuffer[0];
        return pixel;
    }
}
