/*
 * Filters textures using summed-area tables, with a GPU path and a CPU path. Blur copies the
 * source into the first of two square power-of-two render targets. It then alternates between the
 * two targets through a series of horizontal passes (technique 0) and vertical passes (technique
 * 1). Each pass's step grows as powers of StepBase. A final pass (technique 2) writes the
 * original-size region into a result target that the object owns and reuses. BuildIntegral builds
 * a summed-area table on the CPU, minus the effect's Bias. RestoreFromIntegral inverts that table
 * by differencing and adds Bias back, choosing a scalar or a four-channel path by pixel format.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;


public sealed class SummedAreaBlur : IDisposable
{
    /// <summary>
    /// Two square targets, each 2^LevelCount wide. Every pass reads the one written last and
    /// renders into the other.
    /// </summary>
    protected RenderTarget2D[] pingPongTargets;

    /// <summary>
    /// LevelCount is the ceiling of log2 of the larger dimension; for example, 600x400 gives 10, so
    /// the targets are 1024x1024.
    /// </summary>
    protected int LevelCount;

    /// <summary>
    /// Read from the effect. BuildIntegral subtracts it from each texel before summing, and the
    /// restore methods add it back, so a round trip returns the original values.
    /// </summary>
    protected Vector4 Bias;

    protected int StepBase;

    protected int passCount;

    protected Rectangle[] horizontalSourceRects;

    protected Rectangle[] verticalSourceRects;

    protected EffectParameter sourceTextureParameter;

    protected EffectParameter stepParameter;

    protected RenderTarget2D resultTarget;

    protected Effect effect;

    protected GraphicsDevice graphicsDevice;

    protected Rectangle bounds;

    protected SpriteBatch spriteBatch;

    public SummedAreaBlur(ContentManager content, PixelFormat format, int width, int height)
    {
        this.LevelCount = this.ComputeLevels(width, height);
        this.graphicsDevice = GraphicsDeviceExtensions.GetGraphicsDevice(content);
        this.effect = GraphicsExtensions.LoadEffect(content, ResourceStrings4.GetString(-194519457));
        this.StepBase = this.effect.Parameters[ResourceStrings4.GetString(-194519414)].GetValue<int>();
        this.Bias = this.effect.Parameters[ResourceStrings4.GetString(-194519393)].GetValue<Vector4>();
        int rowIndex, columnIndex;
        // 2^LevelCount is at least as large as both dimensions. A 1x1 input gives a size of 1 and
        // zero passes.
        var targetSize = (int)(Math.Pow(2, this.LevelCount));
        this.passCount = this.LevelCount;
        this.sourceTextureParameter = this.effect.Parameters[ResourceStrings4.GetString(-194523590)];
        this.stepParameter = this.effect.Parameters[ResourceStrings4.GetString(-194519391)];
        int targetIndex, offsetX, offsetY;
        Vector2 size = new Vector2(targetSize, targetSize);
        // The shader receives the size of one texel of the ping-pong targets, not of the original
        // image.
        Vector2 texelSize = new Vector2(1 / size.X, 1 / size.Y);
        this.effect.Parameters[ResourceStrings4.GetString(-194525796)].SetValue<Vector2>(texelSize);
        this.pingPongTargets = new RenderTarget2D[2];
        for (targetIndex = 0; targetIndex < this.pingPongTargets.Length; targetIndex++)
        {
            this.pingPongTargets[targetIndex] = GraphicsExtensions.CreateRenderTarget(this.graphicsDevice, targetSize, targetSize, format, TextureFlags.RenderTarget | TextureFlags.ShaderResource, 1);
        }

        this.bounds = new Rectangle(0, 0, width, height);
        this.resultTarget = GraphicsExtensions.CreateRenderTarget(this.graphicsDevice, this.bounds.Width, this.bounds.Height, format, TextureFlags.RenderTarget | TextureFlags.ShaderResource, 1);
        this.horizontalSourceRects = new Rectangle[this.passCount];
        for (rowIndex = 0; rowIndex < this.horizontalSourceRects.Length; rowIndex++)
        {
            offsetX = 0;
            if (rowIndex > 0)
            {
                // Pass 0 uses offset 0; pass i uses StepBase^(i-1). With StepBase 2 the offsets
                // are 0, 1, 2, 4, 8, one power behind that pass's step.
                offsetX = (int)(Math.Pow(this.StepBase, rowIndex - 1));
            }

            // Each rectangle starts offsetX columns in and is narrowed by the same amount, so it
            // stays inside the original width rather than the padded target size.
            this.horizontalSourceRects[rowIndex] = new Rectangle(offsetX, 0, this.resultTarget.Width - offsetX, this.resultTarget.Height);
        }

        this.verticalSourceRects = new Rectangle[this.passCount];
        for (columnIndex = 0; columnIndex < this.verticalSourceRects.Length; columnIndex++)
        {
            offsetY = 0;
            if (columnIndex > 0)
            {
                offsetY = (int)(Math.Pow(this.StepBase, columnIndex - 1));
            }

            // Same scheme as the horizontal rectangles, applied to rows: the top offsetY rows are
            // left out of the region drawn in that pass.
            this.verticalSourceRects[columnIndex] = new Rectangle(0, offsetY, this.resultTarget.Width, this.resultTarget.Height - offsetY);
        }

        this.spriteBatch = new SpriteBatch(this.graphicsDevice, 2048);
    }

    protected int ComputeLevels(int width, int height)
    {
        // Math.Log with base 2, rounded up, so any size that is not a power of two moves up to the
        // next level.
        var levels = (int)(Math.Ceiling(Math.Log(Math.Max(width, height), 2)));
        return levels;
    }

    public Texture2DBase Blur(Texture2DBase source)
    {
        return this.ApplyBlurPasses(source);
    }

    protected Texture2DBase ApplyBlurPasses(Texture2DBase source)
    {
        int targetIndex = 0;
        // Depth testing is switched off and the viewport is set to cover the whole padded target
        // before the source is copied into target 0 at the origin.
        this.graphicsDevice.SetDepthStencilState(this.graphicsDevice.DepthStencilStates.None);
        this.graphicsDevice.SetRenderTargets(this.pingPongTargets[targetIndex]);
        Texture2DBase current;
        int horizontalPass, verticalPass;
        Rectangle horizontalRect, verticalRect;
        var viewport = this.graphicsDevice.Viewport;
        viewport.X = 0;
        viewport.Y = 0;
        viewport.Width = this.pingPongTargets[targetIndex].Width;
        viewport.Height = this.pingPongTargets[targetIndex].Height;
        this.graphicsDevice.Viewport = viewport;
        this.spriteBatch.Begin(SpriteSortMode.Immediate, this.graphicsDevice.BlendStates.Opaque, this.graphicsDevice.SamplerStates.Default, this.graphicsDevice.DepthStencilStates.None, this.graphicsDevice.RasterizerStates.CullNone);
        this.spriteBatch.Draw(source, Vector2.Zero, Color.White);
        this.spriteBatch.End();
        this.graphicsDevice.ResetTargets();
        current = this.pingPongTargets[targetIndex];
        // Together with the modulo at the top of each loop, this makes the write index alternate
        // 1, 0, 1, ... and carries over from the horizontal loop into the vertical one.
        targetIndex++;
        this.effect.CurrentTechnique = this.effect.Techniques[0];
        for (horizontalPass = 0; horizontalPass < this.passCount; horizontalPass++)
        {
            targetIndex %= 2;
            this.sourceTextureParameter.SetResource(current);
            var step = (int)(Math.Pow(this.StepBase, horizontalPass));
            this.stepParameter.SetValue(step);
            this.graphicsDevice.SetRenderTargets(this.pingPongTargets[targetIndex]);
            this.spriteBatch.Begin(SpriteSortMode.Immediate, this.graphicsDevice.BlendStates.Opaque, this.graphicsDevice.SamplerStates.Default, this.graphicsDevice.DepthStencilStates.None, this.graphicsDevice.RasterizerStates.CullNone);
            // Beginning in Immediate mode and applying the pass after Begin makes the draw use the
            // effect's pixel shader instead of the batch's default.
            this.effect.CurrentTechnique.Passes[0].Apply();
            horizontalRect = this.horizontalSourceRects[horizontalPass];
            // Using the same rectangle as source and destination keeps texels in place. Columns
            // left of the offset are not drawn in this pass.
            this.spriteBatch.Draw(current, horizontalRect, horizontalRect, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
            this.spriteBatch.End();
            this.graphicsDevice.ResetTargets();
            current = this.pingPongTargets[targetIndex];
            targetIndex++;
        }

        // The vertical passes start from the last horizontal output, so both directions are
        // processed in turn.
        this.effect.CurrentTechnique = this.effect.Techniques[1];
        for (verticalPass = 0; verticalPass < this.passCount; verticalPass++)
        {
            targetIndex %= 2;
            this.sourceTextureParameter.SetResource(current);
            var step = (int)(Math.Pow(this.StepBase, verticalPass));
            this.stepParameter.SetValue(step);
            this.graphicsDevice.SetRenderTargets(this.pingPongTargets[targetIndex]);
            verticalRect = this.verticalSourceRects[verticalPass];
            this.spriteBatch.Begin(SpriteSortMode.Immediate, this.graphicsDevice.BlendStates.Opaque, this.graphicsDevice.SamplerStates.Default, this.graphicsDevice.DepthStencilStates.None, this.graphicsDevice.RasterizerStates.CullNone);
            this.effect.CurrentTechnique.Passes[0].Apply();
            this.spriteBatch.Draw(current, verticalRect, verticalRect, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
            this.spriteBatch.End();
            this.graphicsDevice.ResetTargets();
            current = this.pingPongTargets[targetIndex];
            targetIndex++;
        }

        this.graphicsDevice.SetRenderTargets(this.resultTarget);
        this.effect.CurrentTechnique = this.effect.Techniques[2];
        this.spriteBatch.Begin(SpriteSortMode.Immediate, this.graphicsDevice.BlendStates.Opaque, this.graphicsDevice.SamplerStates.Default, this.graphicsDevice.DepthStencilStates.None, this.graphicsDevice.RasterizerStates.CullNone);
        this.effect.CurrentTechnique.Passes[0].Apply();
        // Only the bounds region, the original width by height, is copied out of the padded target
        // into the result.
        this.spriteBatch.Draw(current, Vector2.Zero, this.bounds, Color.White);
        this.spriteBatch.End();
        this.graphicsDevice.ResetTargets();
        // The same result target is returned on every call, so the next Blur overwrites it, and
        // Dispose releases it.
        return this.resultTarget;
    }

    public Texture2DBase BuildIntegral(Texture2DBase source)
    {
        int y, x;
        Vector4 sum;
        // Reads the source as Color texels, so the source format must match Color for GetData.
        var colors = new Color[source.Width * source.Height];
        source.GetData(colors);
        var integral = new Vector4[source.Width * source.Height];
        for (y = 0; y < source.Height; y++)
        {
            for (x = 0; x < source.Width; x++)
            {
                // Standard summed-area recurrence: value minus Bias, plus the left and upper sums,
                // minus the upper-left sum. For biased values a b in the first row and c d in the
                // second, the last entry is a+b+c+d.
                sum = colors[y * source.Width + x].ToVector4() - this.Bias;
                if (x > 0) sum += integral[y * source.Width + (x - 1)];
                if (y > 0) sum += integral[(y - 1) * source.Width + x];
                if (x > 0 && y > 0) sum -= integral[(y - 1) * source.Width + (x - 1)];
                integral[y * source.Width + x] = sum;
            }
        }

        // Returns a new immutable Rgba32Float texture that is not stored on this object.
        return GraphicsExtensions.CreateTextureFromData(this.graphicsDevice, source.Width, source.Height, PixelFormats2.Rgba32Float, integral, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
    }

    public Texture2DBase RestoreFromIntegral(Texture2DBase source)
    {
        return this.RestoreByFormat(source);
    }

    Texture2DBase RestoreByFormat(Texture2DBase source)
    {
        // R32Float takes the scalar path, which uses only Bias.X. Every other format is read back
        // as four floats per texel.
        if (source.Format == PixelFormats2.R32Float)
        {
            var scalarResult = this.RestoreScalarIntegral(source);
            return scalarResult;
        }

        var vectorResult = this.RestoreVectorIntegral(source);
        return vectorResult;
    }

    Texture2DBase RestoreVectorIntegral(Texture2DBase source)
    {
        int y, x;
        Vector4 value;
        var integral = new Vector4[source.Width * source.Height];
        source.GetData(integral);
        var restored = new Vector4[source.Width * source.Height];
        for (y = 0; y < source.Height; y++)
        {
            for (x = 0; x < source.Width; x++)
            {
                value = integral[y * source.Width + x];
                if (x > 0) value -= integral[y * source.Width + (x - 1)];
                if (y > 0) value -= integral[(y - 1) * source.Width + x];
                // Reverses the recurrence, recovering value minus Bias for each texel.
                if (x > 0 && y > 0) value += integral[(y - 1) * source.Width + (x - 1)];
                // Alpha is forced to 1 before Bias is added, so the output alpha is 1 + Bias.W
                // whatever the table held.
                value.W = 1;
                restored[y * source.Width + x] = value + this.Bias;
            }
        }

        return GraphicsExtensions.CreateTextureFromData(this.graphicsDevice, source.Width, source.Height, PixelFormats2.Rgba32Float, restored, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
    }

    Texture2DBase RestoreScalarIntegral(Texture2DBase source)
    {
        int y, x;
        float value;
        var integral = new float[source.Width * source.Height];
        source.GetData(integral);
        var restored = new float[source.Width * source.Height];
        for (y = 0; y < source.Height; y++)
        {
            for (x = 0; x < source.Width; x++)
            {
                value = integral[y * source.Width + x];
                if (x > 0) value -= integral[y * source.Width + (x - 1)];
                if (y > 0) value -= integral[(y - 1) * source.Width + x];
                if (x > 0 && y > 0) value += integral[(y - 1) * source.Width + (x - 1)];
                // Only the first Bias component applies to single-channel data.
                restored[y * source.Width + x] = value + this.Bias.X;
            }
        }

        return GraphicsExtensions.CreateTextureFromData(this.graphicsDevice, source.Width, source.Height, PixelFormats2.R32Float, restored, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
    }

    public void Dispose()
    {
        // Releases both ping-pong targets, the result target and the effect. Textures previously
        // returned by Blur become unusable after this.
        foreach (var target in this.pingPongTargets)
        {
            target.Dispose();
        }

        this.resultTarget.Dispose();
        this.effect.Dispose();
    }
}
