/*
 * Runs a one-texel-wide R32Float render pass that combines an input texture with a per-camera
 * weight array, and keeps a CPU-readable staging texture matching the output target. The
 * constructor reads the camera count and the first character's bone count from the session, pushes
 * the counts into the effect, and sizes the weight array from a count stored in the effect itself.
 * UpdateWeights fills the weights either evenly across cameras or for the current camera only,
 * scaled by 1/sigma². ApplyFilter binds the input and draws; ApplyWithTechnique runs the same draw
 * under the alternate technique and then restores the default.
 */
using System;
using evveTix.CharacterAnimation;
using SharpDX;
using SharpDX.Toolkit;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;


public sealed class BoneWeightFilter : RenderPass

{
    readonly double sigma;
    readonly uint sliceCount;
    readonly uint weightCount;
    /// <summary>
    /// Same description as the render target, but CPU-readable; released in Dispose before the base
    /// pass.
    /// </summary>
    public readonly Texture2D StagingTexture;
    readonly SessionSnapshot snapshot;
    readonly int boneCount;
    readonly uint rowCount;
    readonly uint cameraCount;
    readonly EffectParameter weightsParameter;
    readonly EffectParameter inputParameter;
    readonly EffectTechnique defaultTechnique;
    readonly EffectTechnique alternateTechnique;
    readonly float[] weights;

    /// <summary>
    /// When false, only the current camera gets a non-zero weight, and ApplyFilter recomputes it on
    /// every call.
    /// </summary>
    public bool uniformWeights = true;

    public BoneWeightFilter(string effectName, ContentManager content, SessionSnapshot session, int rows, int spread, int slices) :
        base(content, effectName, PixelFormats2.R32Float, 1, rows)
    {
        var description = this.target.Description;
        var stagingDescription = description.ToStagingDescription();
        // Adding read access to the staging copy lets pass results be copied here and read back on
        // the CPU.
        stagingDescription.CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read;
        this.StagingTexture = GraphicsExtensions.CreateTexture2D(this.device, stagingDescription);
        this.snapshot = session;
        // Requires the session to hold at least one character; only the first character's bone
        // count is used.
        this.boneCount = this.snapshot.GetCharacters()[0].Bones.Count;
        this.rowCount = (uint)rows;
        this.sigma = spread;
        this.sliceCount = (uint)slices;
        this.cameraCount = (uint)this.snapshot.GetCameras().Count;
        this.defaultTechnique = this.effect.CurrentTechnique;
        this.alternateTechnique = this.effect.Techniques[ResourceStrings4.GetString(-194612645)];
        // The weight array length comes from the effect's own value, not from the session's camera
        // count.
        this.weightCount = this.effect.Parameters[ResourceStrings4.GetString(-194631176)].GetValue<uint>();
        this.effect.Parameters[ResourceStrings4.GetString(-194551851)].SetValue(this.cameraCount);
        this.effect.Parameters[ResourceStrings4.GetString(-194612640)].SetValue((uint)rows);
        this.effect.Parameters[ResourceStrings4.GetString(-194612600)].SetValue((uint)slices);
        this.weightsParameter = this.effect.Parameters[(ResourceStrings4.GetString(-194612239))];
        this.inputParameter = this.effect.Parameters[(ResourceStrings4.GetString(-194612584))];
        this.effect.Parameters[(ResourceStrings4.GetString(-194631080))].SetResource(this.device.SamplerStates.PointClamp);
        this.weights = new float[this.weightCount];
    }

    public override void Dispose()
    {
        this.StagingTexture.Dispose();
        base.Dispose();
    }

    public void UpdateWeights()
    {
        // Example: spread 2 gives scale 0.25; in uniform mode with 4 cameras, each weight is
        // 0.0625.
        var scale = 1D / (this.sigma * this.sigma);
        if (this.uniformWeights)
        {
            for (int index = 0; index < this.weightCount; index++)
            {
                this.weights[index] = (float)(scale / this.snapshot.GetCameras().Count);
            }
        }
        else
        {
            int index;
            for (index = 0; index < this.weightCount; index++)
            {
                this.weights[index] = 0;
            }

            var currentCamera = this.snapshot.GetCurrentCameraIndex();
            // The current camera index must be below weightCount, or this indexing throws.
            this.weights[currentCamera] = (float)(scale);
        }

        this.weightsParameter.SetValue(this.weights);
    }

    private float GetBoneTexelCoord(int boneIndex)
    {
        var index = boneIndex;
        var coord = RenderPass.ToTexelCoord(index, this.boneCount);
        return coord;
    }

    public Texture2DBase ApplyFilter(Texture2DBase input)
    {
        // A rowCount with either low bit set is not a multiple of four: 12 passes, 10 throws.
        if ((this.rowCount & 3) != 0)
        {
            throw new NotImplementedException();
        }

        int index;
        // In uniform mode, the values from the last UpdateWeights stay on the effect; otherwise
        // they are rebuilt here, so a camera change is picked up on every call.
        if (!this.uniformWeights)
        {
            for (index = 0; index < this.weightCount; index++)
            {
                this.weights[index] = 0;
            }

            var currentCamera = this.snapshot.GetCurrentCameraIndex();
            double scale = 1D / (this.sigma * this.sigma);
            this.weights[currentCamera] = (float)(scale);
            this.weightsParameter.SetValue(this.weights);
        }

        this.inputParameter.SetResource(input);
        // The output is a single column, rowCount texels tall; the same rectangle serves as both
        // source and destination region.
        var region = new Rectangle(0, 0, 1, (int)(this.rowCount));
        this.device.SetBlendState(this.device.BlendStates.Opaque);
        return this.Apply2(region.Width, region.Height, region, region);
    }

    public Texture2DBase ApplyWithTechnique(Texture2D input)
    {
        if (this.alternateTechnique == null)
        {
            throw new NotImplementedException();
        }

        var activeEffect = this.effect;
        // The alternate technique applies only for this one ApplyFilter call; the default is
        // restored afterwards.
        activeEffect.CurrentTechnique = this.alternateTechnique;
        var result = this.ApplyFilter(input);
        this.effect.CurrentTechnique = this.defaultTechnique;
        return result;
    }

    public float GetWeight(PoseStore poses, int cameraIndex)
    {
        // Returns the value from the most recent UpdateWeights or non-uniform ApplyFilter; no
        // weight is computed here.
        var weight = this.weights[cameraIndex];
        return weight;
    }
}
