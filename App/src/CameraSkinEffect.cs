using System.Collections.Generic;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Makes the per-camera UV shift texture of a pose batch from the batch's absolute pose texture
/// (CharacterBatchRenderer2's transform processor): the cameras' view-projections are set when the
/// cameras change, and each batch is drawn into the target. The effect is named after this class
/// and its parameters are bound by their field names, as the source holds no names for them.
/// </summary>
public sealed class CameraSkinEffect : RenderPass
{
    private EffectParameter ViewProjections;
    private EffectParameter PoseTexture;
    private EffectParameter PoseCount;

    public CameraSkinEffect(ContentManager content, int width, int height)
        : base(content, nameof(CameraSkinEffect), PixelFormats2.Rgba32Float, width, height)
    {
        BindEffectParameters(this, effect);
    }

    public void UpdateCameras(List<evveTix.Optics.Camera> cameras)
    {
        var viewProjections = new Matrix[cameras.Count];
        for (int i = 0; i < cameras.Count; i++)
        {
            viewProjections[i] = cameras[i].View * cameras[i].Projection;
        }
        ViewProjections.SetValue(viewProjections);
    }

    public Texture2DBase SetTexture(Texture2DBase poses, int count)
    {
        PoseTexture.SetResource(poses);
        PoseCount.SetValue((uint)count);
        return Apply6();
    }
}
