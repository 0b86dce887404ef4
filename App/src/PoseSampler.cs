/*
 * Drives GPU collision sampling of posed characters. SkeletonBuffer forwards its ActionTarget
 * calls to a PoseCaptureRenderer and to a SpinePipeline that is built on the first Attach from the
 * renderer's outputs. PoseSampler skins a batch of poses and renders the character's capsules. It
 * then runs a weight effect over a texture with one column per collision-object pair and one row
 * per sample, and reads the result back to add thresholded values into a caller's array. Evaluate
 * works with the proportions, capsules and threshold that PrepareBatch last uploaded.
 */
using System;
using System.Linq;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using evveTix.CharacterAnimation;

#region SkeletonBuffer

public sealed class SkeletonBuffer : ActionTarget
{
    /// <summary>
    /// Sizes both renderers and textureData, so ApplyValues can only fill arrays no longer than
    /// this count.
    /// </summary>
    private readonly int numberOfInstances;
    private PoseCaptureRenderer intervalTreeRenderer;
    /// <summary>
    /// Null until the first Attach, so ConfigurePipeline, Prepare, Update, ApplyValues and
    /// GetOutputBuffer need Attach to have run first.
    /// </summary>
    private SpinePipeline collisionRenderer;
    private readonly float[] textureData;

    public SkeletonBuffer(SharpDX.Toolkit.Content.ContentManager content, SessionSnapshot scene, bool isLowResolution, int numberOfInstances)
        : base(content)
    {
        this.numberOfInstances = numberOfInstances;
        intervalTreeRenderer = isLowResolution
            ? new PoseCaptureRenderer(content, 256, numberOfInstances, SkinnedCharacter.JointSetThree)
            : new PoseCaptureRenderer(content, 384, numberOfInstances, SkinnedCharacter.JointSetTwo);
        textureData = new float[numberOfInstances];
    }

    /// <inheritdoc />
    public override void ConfigurePipeline()
    {
        intervalTreeRenderer.ConfigurePipeline();
        collisionRenderer.ApplyStage(numberOfInstances);
    }
    /// <inheritdoc />
    public override void Attach(SessionSnapshot scene)
    {
        intervalTreeRenderer.Attach(scene);
        // The first Attach builds the pipeline over the renderer's pose batch and output buffer.
        // Later calls only repoint it at the current output buffer.
        if (collisionRenderer == null)
        {
            collisionRenderer = new SpinePipeline(scene, Content, 128, intervalTreeRenderer.GetAbsolutePoseBatch(),
                intervalTreeRenderer.GetOutputBuffer());
            return;
        }
        collisionRenderer.UpdateViewport(intervalTreeRenderer.GetOutputBuffer());
    }

    /// <inheritdoc />
    public override void SetSource(IFloatBufferProvider source)
    {
        intervalTreeRenderer.SetSource(source);
    }

    /// <inheritdoc />
    public override void Prepare(SessionSnapshot scene, int count)
    {
        intervalTreeRenderer.Prepare(scene, count);
        collisionRenderer.PrepareBatch(count);
    }

    /// <inheritdoc />
    public override void SetPoses(PoseStore[] poses)
    {
        intervalTreeRenderer.SetPoses(poses);
    }

    /// <inheritdoc />
    public override void Update()
    {
        intervalTreeRenderer.Update();
        collisionRenderer.StopPipeline();
    }

    /// <inheritdoc />
    public override void ApplyValues(double[] result)
    {
        // Reads the GPU output into the float array, then widens each value into result; values
        // overwrite result rather than add to it.
        collisionRenderer.ReadOutput(textureData);
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = textureData[i];
        }
    }

    /// <inheritdoc />
    public override Texture2DBase GetResult()
    {
        return intervalTreeRenderer.GetResult();
    }
    /// <inheritdoc />
    public override Buffer<float> GetOutputBuffer()
    {
        return collisionRenderer.GetPrimaryBuffer();
    }

    protected override void DisposeManaged()
    {
        base.DisposeManaged();
        // The checks cover disposal before any Attach, when collisionRenderer was never created.
        if (intervalTreeRenderer != null)
        {
            intervalTreeRenderer.Dispose();
        }
        if (collisionRenderer != null)
        {
            collisionRenderer.Dispose();
        }
    }
}

#endregion SkeletonBuffer

#region PoseSampler

public sealed class PoseSampler : DeformerBase
{
    private readonly Character3D character;
    private readonly GraphicsDevice graphicsDevice;
    protected readonly CapsuleTextureRenderPass PoseEffect;
    protected readonly EffectTextureRenderer WeightEffect;
    private readonly Texture stagingTexture;
    private readonly float[] textureData;
    protected readonly TexturePostProcessor BlendEffect;
    private readonly SkinningRenderer skinningRenderer;
    protected readonly Texture2D WeightTexture;

    private readonly EffectParameter collisionParameter, boneParameter;
    private readonly TexturePostProcessor spriteBatch;
    private readonly EffectParameter thresholdParameter;
    protected readonly int SampleCount = 128;

    /// <summary>
    /// Collision values at or below this count as no collision, on the GPU and in AddCorrections.
    /// </summary>
    public double Threshold;

    public PoseSampler(SessionSnapshot snapshot, SharpDX.Toolkit.Content.ContentManager content)
        : base(snapshot)
    {
        graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        // The sampler works on its own clone; PrepareBatch later copies proportions into it from
        // the session's character.
        this.character = snapshot.GetSelectedCharacter().Clone();
        PoseEffect = new CapsuleTextureRenderPass(content, this.character, SampleCount);
        // Numbers collision objects across all bones in enumeration order, with each bone's slot
        // picked by GetDepth(). Example: bones with 2, 1 and 3 objects get 0–1, 2 and 3–5, and
        // index ends at 6, the count passed to ToTexelCoord.
        int index = 0;
        var collisionObjectsPerBone = new int[this.character.Bones.Count][];
        foreach (var bone in this.character.Bones)
        {
            collisionObjectsPerBone[bone.GetDepth()] = new int[bone.CollisionObjects.Count];
            for (int i = 0; i < bone.CollisionObjects.Count; ++i)
            {
                collisionObjectsPerBone[bone.GetDepth()][i] = index++;
            }
        }

        // Counts object pairs, not objects: for each collision, first-bone objects times
        // second-bone objects. For example, 3×2 plus 1×1 gives 7. It reads the session's
        // character, not the clone.
        int totalCollisionObjects = GetSession().GetSelectedCharacter().Collisions.Sum(collision => collision.GetFirstBone().CollisionObjects.Count * collision.GetSecondBone().CollisionObjects.Count);

        {
            // Row i is sample i and column frame2DIndex is one pair, so every row repeats the same
            // pair coordinates. With 7 pairs, pair 2 of sample 1 sits at 1×7+2 = 9.
            Vector2[] frame2D = new Vector2[totalCollisionObjects * SampleCount];
            int frame2DIndex = 0;
            foreach (var collision in GetSession().GetSelectedCharacter().Collisions)
            {
                // Pairs run collision by collision, first-bone object outer and second-bone object
                // inner. In a 3×2 collision, first object 1 with second object 0 becomes column 2.
                for (int firstColIndex = 0; firstColIndex < collision.GetFirstBone().CollisionObjects.Count; firstColIndex++)
                {
                    for (int secondColIndex = 0; secondColIndex < collision.GetSecondBone().CollisionObjects.Count; secondColIndex++)
                    {
                        int firstColObjectIndex = collisionObjectsPerBone[collision.GetFirstBone().GetDepth()][firstColIndex];
                        int secondColObjectIndex = collisionObjectsPerBone[collision.GetSecondBone().GetDepth()][secondColIndex];
                        // Each pair holds the texel coordinates of its two objects, taken from
                        // their global numbers and the object total.
                        Vector2 cmp = new Vector2(RenderPass.ToTexelCoord(firstColObjectIndex, index), RenderPass.ToTexelCoord(secondColObjectIndex, index));

                        for (int i = 0; i < SampleCount; i++)
                        {
                            frame2D[i * totalCollisionObjects + frame2DIndex] = cmp;
                        }
                        frame2DIndex++;
                    }
                }
            }

            // Immutable and built once, so the pair layout is fixed for this sampler's life.
            WeightTexture = GraphicsExtensions.CreateTextureFromData<Vector2>(graphicsDevice, totalCollisionObjects, SampleCount, PixelFormats2.Rg32Float,
                    frame2D, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);

            WeightEffect = new EffectTextureRenderer(content, ResourceStrings4.GetString(-194630675), PixelFormats2.R32Float, totalCollisionObjects, SampleCount);
            WeightEffect.GetEffect().Parameters["Epsilon"].SetValue(0.0000001f);
            RenderPass.SetSamplers(WeightEffect.GetEffect(), graphicsDevice.SamplerStates.PointClamp);
            // The staging copy lets AddCorrections read the weight target on the CPU; textureData
            // holds one float per texel.
            stagingTexture = WeightEffect.GetTarget().ToStaging();
            textureData = new float[WeightEffect.GetTarget().Width * WeightEffect.GetTarget().Height];

            // Same shader and size as WeightEffect, but GetResult renders through it into its own
            // target.
            BlendEffect = new TexturePostProcessor(content, ResourceStrings4.GetString(-194630675), PixelFormats2.R32Float, totalCollisionObjects, SampleCount);
            BlendEffect.GetEffect().Parameters["Epsilon"].SetValue(0.0000001f);
            RenderPass.SetSamplers(BlendEffect.GetEffect(), graphicsDevice.SamplerStates.PointClamp);

            skinningRenderer = new SkinningRenderer(content, this.character, SampleCount);

            collisionParameter = WeightEffect.GetEffect().Parameters["bvhCollision"];
            boneParameter = WeightEffect.GetEffect().Parameters["boneIndex"];

            spriteBatch = new TexturePostProcessor(content, ResourceStrings4.GetString(-194631107), PixelFormats2.R32Float, 1, SampleCount);
            spriteBatch.GetEffect().Parameters[ResourceStrings4.GetString(-194631080)].SetResource(graphicsDevice.SamplerStates.PointClamp);
            thresholdParameter = spriteBatch.GetEffect().Parameters[ResourceStrings4.GetString(-194631062)];
            RenderPass.SetSamplers(spriteBatch.GetEffect(), graphicsDevice.SamplerStates.PointClamp);

            // Seeds every frame with a T-pose so the skinning renderer holds valid data before the
            // first batch.
            InitializePoses();
        }
    }

    /// <inheritdoc />
    public override Texture2DBase GetOutputTexture()
    {
        // There is no texture output; results come back through Evaluate's array, GetResult or
        // ReadWeights.
        return null;
    }

    protected override void DisposeResources()
    {
        WeightTexture.Dispose();
        PoseEffect.Dispose();
        WeightEffect.Dispose();
        stagingTexture.Dispose();
        BlendEffect.Dispose();
        skinningRenderer.Dispose();
        spriteBatch.Dispose();
        base.DisposeResources();
    }

    private void InitializePoses()
    {
        PoseStore[] poses = new PoseStore[SampleCount];
        for (int i = 0; i < poses.Length; i++)
        {
            poses[i] = new PoseStore();
            poses[i].KeyPose1 = GetSession().GetSelectedCharacter().TPose.Clone();
        }
        skinningRenderer.UpdateFrames(poses);
    }

    /// <inheritdoc />
    public override void PrepareBatch(int count)
    {
        base.PrepareBatch(count);
        // Copies proportions into the clone, then uploads bone offsets, capsules and the
        // threshold, so edits to the session's character reach the GPU passes.
        character.CopyProportionsFrom(GetSession().GetSelectedCharacter());
        skinningRenderer.UploadBoneOffsets();
        PoseEffect.UploadCapsules();
        thresholdParameter.SetValue((float)Threshold);
    }

    /// <inheritdoc />
    public override void Evaluate(PoseStore[] character, double[] result)
    {
        // The GPU passes run before the readback; AddCorrections alone would read whatever the
        // previous batch left.
        ApplyPoses(character);
        AddCorrections(result);
    }

    public void ApplyPoses(PoseStore[] character)
    {
        skinningRenderer.UpdateFrames(character);
        RunPoseEffect(character.Length, skinningRenderer);
    }

    public void RunPoseEffect(int count, SkinningRenderer renderer)
    {
        // Binds the skinned target and its three layer targets as capsule-pass inputs and draws
        // count poses. The two capsule outputs then feed the weight effect, which renders over the
        // pair texture.
        PoseEffect.GetSourceParam().SetResource(renderer.GetTarget());
        PoseEffect.GetCapsuleCountParam().SetResource(renderer.GetLayerTargetA());
        PoseEffect.GetStartsParam().SetResource(renderer.GetLayerTargetB());
        PoseEffect.GetEndsParam().SetResource(renderer.GetLayerTargetC());
        PoseEffect.Draw(count);
        collisionParameter.SetResource(PoseEffect.GetTarget());
        boneParameter.SetResource(PoseEffect.GetTarget2());
        WeightEffect.Render(WeightTexture, null, count);
    }

    public Texture2DBase GetResult(PoseStore[] character)
    {
        skinningRenderer.UpdateFrames(character);
        PoseEffect.GetSourceParam().SetResource(skinningRenderer.GetTarget());
        PoseEffect.GetCapsuleCountParam().SetResource(skinningRenderer.GetLayerTargetA());
        PoseEffect.GetStartsParam().SetResource(skinningRenderer.GetLayerTargetB());
        PoseEffect.GetEndsParam().SetResource(skinningRenderer.GetLayerTargetC());
        PoseEffect.Draw(character.Length);
        // Same pass as RunPoseEffect, except that the capsule outputs feed BlendEffect and its
        // drawn texture is returned.
        BlendEffect.GetEffect().Parameters["bvhCollision"].SetResource(PoseEffect.GetTarget());
        BlendEffect.GetEffect().Parameters["boneIndex"].SetResource(PoseEffect.GetTarget2());
        return BlendEffect.Draw(WeightTexture);
    }

    public float[] ReadWeights(PoseStore[] character)
    {
        Texture2DBase collisionResult = GetResult(character);
        // One float per texel, width times height.
        float[] result = new float[collisionResult.Width * collisionResult.Height];
        collisionResult.GetData(result);
        return result;
    }

    public void AddCorrections(double[] result)
    {
        graphicsDevice.ResetTargets();
        // The weight target is copied through the staging texture into textureData before
        // thresholding.
        WeightEffect.GetTarget().GetData(stagingTexture, textureData, 0, 0, false);
        // Stops at the shorter array, leaving extra result entries unchanged; values are added, so
        // result must already hold its base values.
        for (int i = 0; i < result.Length && i < textureData.Length; i++)
        {
            double val = LegPostureError.ApplyThreshold(textureData[i], Threshold);
            result[i] += val;
        }
    }

    public void DrawWeights(RenderTarget2D output)
    {
        // Targets are reset first so the weight target is not still bound for output while it is
        // read.
        graphicsDevice.ResetTargets();
        Texture2DBase result = WeightEffect.GetTarget();
        Rectangle destinationRectangle = new Rectangle(0, 0, result.Width, result.Height);
        // Source and destination are both the full weight target size, so it lands 1:1 in the
        // top-left of output.
        spriteBatch.DrawWithState(result, output, destinationRectangle, destinationRectangle);
    }
}

#endregion PoseSampler
