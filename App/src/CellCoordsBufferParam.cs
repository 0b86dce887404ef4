using evveTix.SharpDXIntegration;

/// <summary>
/// The effect's cell-coordinates buffer parameter, bound by
/// <see cref="EffectParameterWrapper.BindParameters"/>.
/// </summary>
public sealed class CellCoordsBufferParam : EffectParameterWrapper
{
}
