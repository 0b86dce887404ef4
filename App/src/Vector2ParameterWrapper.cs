using evveTix.SharpDXIntegration;
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Wraps an effect parameter holding a <see cref="Vector2" />.
/// </summary>
public sealed class Vector2ParameterWrapper : EffectParameterWrapper
{
    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    public Vector2 Value
    {
        // Each read and write goes straight to the effect parameter, so no copy is kept here.
        get => this.param.GetValue<Vector2>();
        set => this.param.SetValue(value);
    }
}
