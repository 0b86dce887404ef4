/*
 * Compute effect that marks foot contact for the session's selected character. At construction it
 * binds four per-bone buffer values, for both feet and both toes looked up by bone depth, together
 * with the matrix buffer. Each SetTechnique call refreshes the ankle and toe heights from the
 * selected character. UpdateBuffers then dispatches one thread group.
 */
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

internal sealed class FootContactEffect : ShaderEffectBase
{
    private readonly EffectParameter _ankleHeightParam;
    private readonly EffectParameter _toeHeightParam;

    public FootContactEffect(SessionSnapshot session, ContentManager content, IBufferProvider buffers, int index, bool flag)
        : base(session, content, buffers, index, flag, ResourceStrings4.GetString(-194631943), 1, 20f)
    {
        // The handles are cached because they are written on every SetTechnique call.
        _ankleHeightParam = effect.Parameters[ResourceStrings4.GetString(-194633446)];
        _toeHeightParam = effect.Parameters[ResourceStrings4.GetString(-194633428)];

        // Each value is looked up in the buffer provider by the bone's depth; these four are set
        // once here.
        effect.Parameters[ResourceStrings4.GetString(-194633412)].SetValue(buffers.GetValueAt(session.GetSelectedCharacter().LFoot.GetDepth()));
        effect.Parameters[ResourceStrings4.GetString(-194633395)].SetValue(buffers.GetValueAt(session.GetSelectedCharacter().RFoot.GetDepth()));
        effect.Parameters[ResourceStrings4.GetString(-194633378)].SetValue(buffers.GetValueAt(session.GetSelectedCharacter().LToe.GetDepth()));
        effect.Parameters[ResourceStrings4.GetString(-194633362)].SetValue(buffers.GetValueAt(session.GetSelectedCharacter().RToe.GetDepth()));
        effect.Parameters[ResourceStrings4.GetString(-194632365)].SetResource(buffers.GetMatrixBuffer());
    }

    public override void SetTechnique(int index)
    {
        base.SetTechnique(index);
        // The heights are written after the base class picks the technique, and are read from the
        // character selected at that moment.
        _ankleHeightParam.SetValue(GetSession().GetSelectedCharacter().AnkleHeight);
        _toeHeightParam.SetValue(GetSession().GetSelectedCharacter().ToeHeight);
    }

    public override void UpdateBuffers()
    {
        // A single thread group is dispatched per update.
        GraphicsDeviceExtensions.ApplyComputeAndDispatch(effect, 1);
    }
}
