/*
 * Evaluates batches of candidate poses for the selected character on the GPU. A SkinningRenderer
 * built on the character returned by Clone() skins each batch. An effect then reads the skinned
 * frames together with joint-position and bone-weight textures and writes one float per pose. All
 * textures are allocated once in the constructor, sized by the bone count and a batch size of 32.
 * Initialize must run for a frame before AccumulateWeights, so that proportions, bone offsets and
 * joint positions match that frame; AccumulateWeights reads the floats back and adds them to the
 * caller's array.
 */
using evveTix.CharacterAnimation;

using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

public sealed class SkinningDeformer : DeformerBase
{
    private readonly Character3D _character;
    private readonly GraphicsDevice _device;
    private readonly Vector4[] _jointPositions;
    private readonly Texture2D _jointTexture;
    private readonly Texture2D _boneWeightTexture;
    private readonly SkinningRenderer _skinningRenderer;
    private readonly EffectTextureRenderer _errorRenderer;
    private readonly Texture2D _emptyTexture;
    private readonly EffectParameter _skinnedFramesParam;
    private readonly int _batchSize = 32;

    public SkinningDeformer(SessionSnapshot session, ContentManager content) : base(session)
    {
        _device = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        // One texel per bone; Initialize fills it with the frame's joint positions, with w set to
        // 0.
        _jointPositions = new Vector4[GetSession().GetSelectedCharacter().Bones.Count];
        _jointTexture = GraphicsExtensions.CreateTextureArray(_device, _jointPositions.Length, 1, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
        float[] weights = PoseLossFunction.ComputeBoneWeights(GetSession().GetSelectedCharacter());
        _boneWeightTexture = GraphicsExtensions.CreateTextureFromData(_device, weights.Length, 1, PixelFormats2.R32Float, weights, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
        _character = GetSession().GetSelectedCharacter().Clone();
        _skinningRenderer = new SkinningRenderer(content, _character, _batchSize);
        _errorRenderer = new EffectTextureRenderer(content, ResourceStrings4.GetString(-194611998), PixelFormats2.R32Float, _jointPositions.Length, _batchSize);
        RenderPass.SetSamplers(_errorRenderer.GetEffect(), _device.SamplerStates.PointClamp);
        // All-zero texture with one row per batch slot, passed to the error renderer as its
        // source.
        float[] empty = new float[weights.Length * _batchSize];
        _emptyTexture = GraphicsExtensions.CreateTextureFromData(_device, weights.Length, _batchSize, PixelFormats2.R32Float, empty, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
        _errorRenderer.GetEffect().Parameters[ResourceStrings4.GetString(-194611446)].SetResource(_boneWeightTexture);
        _errorRenderer.GetEffect().Parameters[ResourceStrings4.GetString(-194611425)].SetResource(_jointTexture);
        _skinnedFramesParam = _errorRenderer.GetEffect().Parameters[ResourceStrings4.GetString(-194524916)];
    }

    public override Texture2DBase GetOutputTexture()
    {
        return null;
    }

    protected override void DisposeResources()
    {
        _jointTexture.Dispose();
        _boneWeightTexture.Dispose();
        _emptyTexture.Dispose();
        _skinningRenderer.Dispose();
        _errorRenderer.Dispose();
        base.DisposeResources();
    }

    public override void Initialize(int frameIndex)
    {
        base.Initialize(frameIndex);
        // Without a selected frame nothing is refreshed. Joint positions are uploaded only when
        // the frame has them, so the texture may keep values from an earlier frame.
        if (GetSession().GetSelectedCharacterFrame() != null)
        {
            _character.CopyProportionsFrom(GetSession().GetSelectedCharacter());
            _skinningRenderer.UploadBoneOffsets();
            if (GetSession().GetSelectedCharacterFrame().JointPositions != null)
            {
                for (int i = 0; i < _jointPositions.Length; i++)
                {
                    _jointPositions[i] = new Vector4(GetSession().GetSelectedCharacterFrame().JointPositions[i], 0f);
                }
                _jointTexture.SetData(_jointPositions);
            }
        }
    }

    public override void AccumulateWeights(PoseStore[] poses, double[] result)
    {
        // A lone pose with no KeyPose1 gets the result of Clone() on the selected pose, so
        // skinning has a key pose to use.
        if (poses.Length == 1 && poses[0].KeyPose1 == null)
        {
            poses[0].KeyPose1 = GetSession().GetSelectedPose().Clone();
        }
        _skinningRenderer.UpdateFrames(poses);
        _skinnedFramesParam.SetResource(_skinningRenderer.GetLayerTargetC());
        _errorRenderer.Render(_emptyTexture, null, poses.Length);
        _device.ResetTargets();
        Texture target = _errorRenderer.GetTarget();
        // One float per target row. Values are added into result rather than assigned, so the
        // caller must clear it for a fresh sum, and result must be no longer than target.Height.
        float[] values = new float[target.Height];
        target.GetData(values, 0, 0, false);
        for (int i = 0; i < result.Length; i++)
        {
            result[i] += values[i];
        }
    }
}
