/*
 * Packs a character's collision capsules into two float textures and binds them to a render effect
 * that draws into two render targets at once. Each capsule gives one start texel (P0 plus the
 * bone's texel coordinate) and one end texel (P1 plus radius). Both the textures and the staging
 * arrays are sized from the base target's width, and the base is given the capsule count. The
 * constructor uploads the capsules once, and UploadCapsules can be called again to refresh them
 * from the current bones. The four stored parameter handles are exposed through getters so callers
 * can set their values before Draw.
 */
using evveTix.CharacterAnimation;
using evveTix.CharacterAnimation.Collision;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed class CapsuleTextureRenderPass : RenderPass
{
    private RenderTarget2D _target2;
    private EffectParameter _sourceParam;
    private EffectParameter _capsuleCountParam;
    private EffectParameter _startsParam;
    private EffectParameter _endsParam;
    /// <summary>
    /// Staging arrays are reused on every upload; each capsule index must stay below _width.
    /// </summary>
    private readonly Vector4[] _starts;
    private readonly Vector4[] _ends;
    private readonly Texture2D _startsTexture;
    private readonly Texture2D _endsTexture;
    private int _width;
    /// <summary>
    /// Read on every UploadCapsules call, so capsule changes show only after re-uploading.
    /// </summary>
    private Character3D _character;

    /// <summary>
    /// The capsule count is computed statically because it is needed in the base constructor call.
    /// </summary>
    public CapsuleTextureRenderPass(ContentManager content, Character3D character, int index)
        : base(content, ResourceStrings4.GetString(-194523557), PixelFormats2.Rgba32Float, CountCapsules(character), index)
    {
        // The second target copies the first one's size and format and is usable as both a shader
        // resource and a render target, so Draw can write two outputs.
        SetTarget2(GraphicsExtensions.CreateRenderTarget(
            GetTarget().GraphicsDevice,
            GetTarget().Width,
            GetTarget().Height,
            GetTarget().Format,
            TextureFlags.ShaderResource | TextureFlags.RenderTarget,
            1));

        _character = character;
        // All later sizing follows this width.
        _width = GetTarget().Width;

        _startsTexture = GraphicsExtensions.CreateTextureArray(device, _width, 1, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Default);
        _endsTexture = GraphicsExtensions.CreateTextureArray(device, _width, 1, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Default);

        _starts = new Vector4[_width];
        _ends = new Vector4[_width];

        // Fills both textures right after they are created.
        UploadCapsules();

        effect.Parameters[ResourceStrings4.GetString(-194523550)].SetResource(_startsTexture);
        effect.Parameters[ResourceStrings4.GetString(-194523518)].SetResource(_endsTexture);

        // These handles are only stored by this class; their values are set by callers through the
        // getters.
        SetSourceParam(effect.Parameters[ResourceStrings4.GetString(-194523486)]);
        SetCapsuleCountParam(effect.Parameters[ResourceStrings4.GetString(-194523456)]);
        SetStartsParam(effect.Parameters[ResourceStrings4.GetString(-194523410)]);
        SetEndsParam(effect.Parameters[ResourceStrings4.GetString(-194524916)]);

        // Point clamp sampling reads texel values as stored, without filtering between capsules.
        RenderPass.SetSamplers(effect, device.SamplerStates.PointClamp);
    }

    public RenderTarget2D GetTarget2()
    {
        return _target2;
    }

    private void SetTarget2(RenderTarget2D value)
    {
        _target2 = value;
    }

    public EffectParameter GetSourceParam()
    {
        return _sourceParam;
    }

    private void SetSourceParam(EffectParameter value)
    {
        _sourceParam = value;
    }

    public EffectParameter GetCapsuleCountParam()
    {
        return _capsuleCountParam;
    }

    private void SetCapsuleCountParam(EffectParameter value)
    {
        _capsuleCountParam = value;
    }

    public EffectParameter GetStartsParam()
    {
        return _startsParam;
    }

    private void SetStartsParam(EffectParameter value)
    {
        _startsParam = value;
    }

    public EffectParameter GetEndsParam()
    {
        return _endsParam;
    }

    private void SetEndsParam(EffectParameter value)
    {
        _endsParam = value;
    }

    public override void Dispose()
    {
        // Releases the second target and both capsule textures before the base disposes its own
        // resources.
        GetTarget2().Dispose();
        _startsTexture.Dispose();
        _endsTexture.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Counts every collision object on every bone; for example, bones with 2, 0 and 1 objects give
    /// 3.
    /// </summary>
    private static int CountCapsules(Character3D character)
    {
        int count = 0;
        for (int j = 0; j < character.Bones.Count; j++)
        {
            for (int i = 0; i < character.Bones[j].CollisionObjects.Count; i++)
            {
                count++;
            }
        }
        return count;
    }

    public void Draw(int rows)
    {
        var targets = new SharpDX.Direct3D11.RenderTargetView[2];
        targets[0] = GetTarget();
        targets[1] = GetTarget2();
        // Both targets are bound together so one quad draw writes to each.
        BindTargets(targets);

        // Only the top rows of the target are drawn, and the same rectangle is used as both source
        // and destination.
        var region = new Rectangle(0, 0, _width, rows);
        quad.Draw(effect, GetTarget().Width, GetTarget().Height, region, region);

        OnAfterRender();
        // Targets are reset afterwards so later passes do not draw into these.
        device.ResetTargets();
    }

    public void UploadCapsules()
    {
        int index = 0;

        // Walks bones and capsules in the same order as CountCapsules, so entry i matches capsule
        // i.
        foreach (Bone3D bone in _character.Bones)
        {
            foreach (Capsule capsule in bone.CollisionObjects)
            {
                // The bone's depth is turned into a texel coordinate over the bone count and kept
                // in W so the shader can find the bone.
                float boneCoord = RenderPass.ToTexelCoord(bone.GetDepth(), _character.Bones.Count);
                float radius = capsule.Radius;
                _starts[index] = new Vector4(capsule.P0, boneCoord);
                _ends[index] = new Vector4(capsule.P1, radius);
                index++;
            }
        }

        // The whole arrays are uploaded, including any entries past the capsule count.
        _startsTexture.SetData(_starts);
        _endsTexture.SetData(_ends);
    }
}
