/// <summary>
/// Finds the strongest point of a texture with a compute effect: FindPeakPoint binds the texture, a
/// starting point and the texel-per-cell scale, then dispatches. The per-cell results are read back
/// into results, each holding XY plus a Z score. The XY of the entry with the highest Z is
/// returned.
/// </summary>
public sealed class TexturePeakFinder : System.IDisposable {
    private readonly int gridWidth;
    private readonly int gridHeight;
    private readonly SharpDX.Toolkit.Graphics.Effect effect;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter textureParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter pointParameter;
    private readonly SharpDX.Toolkit.Graphics.EffectParameter texelUnitParameter;
    private readonly int groupCount;
    private readonly SharpDX.Toolkit.Graphics.Buffer resultBuffer;
    private readonly SharpDX.Toolkit.Graphics.Buffer stagingBuffer;
    private readonly SharpDX.Vector3[] results;
    public void Dispose() {
        effect.Dispose(); resultBuffer.Dispose(); stagingBuffer.Dispose();
    }
    public SharpDX.Vector2 FindPeakPoint(SharpDX.Toolkit.Graphics.Texture2DBase a, SharpDX.Vector2 c) {
        textureParameter.SetResource(a);
        pointParameter.SetValue(c);
        // Texture size per grid cell, for example 1024×512 over a 32×16 grid gives (32, 32).
        var texelUnit = new SharpDX.Vector2((float)a.Width / gridWidth, (float)a.Height / gridHeight);
        texelUnitParameter.SetValue(texelUnit);
        GraphicsDeviceExtensions.Dispatch(effect, groupCount);
        resultBuffer.GetData(stagingBuffer, results);
        var pivot = FindMaxZ();
        return (SharpDX.Vector2)pivot;
    }
    /// <summary>
    /// Keeps the first entry among equal maxima because the comparison is strict. If no Z exceeds
    /// float.MinValue, for example when every Z is NaN, all components stay at float.MinValue.
    /// </summary>
    private SharpDX.Vector3 FindMaxZ() {
        var max = new SharpDX.Vector3(float.MinValue);
        for (int i = 0; i < results.Length; i++) {
            if (results[i].Z > max.Z) {
                max = results[i];
            }
        }
        return max;
    }
}
