/*
 * Draws a half-transparent box for a MassObject model. ApplyDefaults creates the box node. Prepare
 * and Render place it by scaling it to the model's size, then applying the model transform and
 * this view's world matrix.
 */
using evveTix.CharacterAnimation;
using System;

public sealed class MassObjectView : RenderableBase, IDisposable
{
    MassObject _Model;
    ModelNode boundingBox;

    public MassObjectView(MassObject model)
    {
        _Model = model;
    }

    public override void ApplyDefaults(Scene2 context)
    {
        base.ApplyDefaults(context);

        boundingBox = ModelNode.Create(LookupKeys.ShaderKeys.LookupKey3, context);
        boundingBox.SetOpacity(0.5f);
    }

    protected override void ReleaseResources()
    {
        // Dispose resources
        if (boundingBox != null)
            boundingBox.Dispose();
        base.ReleaseResources();
    }

    /// <summary>
    /// This overload draws nothing; only the overload that takes a translation draws the box.
    /// </summary>
    public override void Render(Scene2 context)
    {

    }

    public override void Render(Scene2 context, SharpDX.Vector4 translate)
    {
        // ApplyDefaults must run before this when the model is non-null, because boundingBox is
        // only created there.
        if (_Model != null)
        {
            boundingBox.SetWorldMatrix(SharpDX.Matrix.Scaling(_Model.Size) * _Model.Transform * GetWorldMatrix());
            boundingBox.Render(context, translate);
        }
    }

    public override void Prepare(Scene2 context)
    {
        if (_Model != null)
        {
            boundingBox.SetWorldMatrix(SharpDX.Matrix.Scaling(_Model.Size) * _Model.Transform * GetWorldMatrix());
            boundingBox.Tint = Tint;
            boundingBox.Prepare(context);
        }
    }
}
