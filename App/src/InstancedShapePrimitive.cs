/*
 * Draws many copies of one shape in a single instanced call. The shape's vertices sit in one
 * vertex buffer, and each copy's transform and color come from an instance buffer that the caller
 * passes in. ApplyDefaults must run first, because it loads the effect and builds the input layout
 * that DrawInstances binds. ReleaseResources disposes the effect and both buffers before handing
 * over to the base. DrawInstances fills the effect's matrix and lighting parameters, chooses blend
 * state by picking mode, then draws and unbinds.
 */
using SharpDX;
using SharpDX.Toolkit.Graphics;
using System.Runtime.InteropServices;
using evveTix.SceneGraph;

public abstract class InstancedShapePrimitive : ShapePrimitive
{
    private Effect effect;

    #region Fields
    protected Buffer<int> indexBuffer;
 
    /// <inheritdoc />
    public override void ApplyDefaults(Scene2 scene)
    {
        base.ApplyDefaults(scene);

        // Loaded here because the scene's content manager is needed; until this runs the field is
        // null and DrawInstances would throw.
        this.effect = GraphicsExtensions.LoadEffect(scene.Content, ResourceStrings4.GetString(-194609138));

        var inputLayoutDescription = GraphicsExtensions.CreateVertexBufferLayout(0,
            VertexPositionNormalColorTexture.VertexElements, 0);
        // The per-vertex layout sits in slot 0 and the InstanceData layout in slot 1, and both are
        // combined into one input layout.
        var inputLayoutInstances = GraphicsExtensions.CreateVertexBufferLayout(1, InstanceData.VertexElements,
            1);

        inputLayout = GraphicsExtensions.CreateVertexInputLayoutFromBuffers(new[] { inputLayoutDescription, inputLayoutInstances });
    }

    /// <inheritdoc />
    protected override void ReleaseResources()
    {
        cytaRia.DisposableHelper.SafeDispose(indexBuffer, effect, vertexBuffer);

        base.ReleaseResources();
    }

    /// <summary>
    /// Override this function for descending classes to perform actual drawing.
    /// </summary>
    /// <param name="context">The rendering context.</param>
    /// <param name="instanceBuffer">The instance buffer.</param>
    /// <param name="instanceCount">The instance count.</param>
    protected virtual void DrawInstances(Scene2 context, Buffer instanceBuffer, int instanceCount, bool picking)
    {
        // SharpDX multiplies row vectors, so the order is world, then view, then projection.
        this.effect.Parameters[ResourceStrings4.GetString(-194609129)].SetValue(this.GetWorldMatrix() * context.View * context.Projection);
        this.effect.Parameters[ResourceStrings4.GetString(-194609093)].SetValue(this.GetWorldMatrix());
        // The inverse-transpose of the world matrix keeps normals perpendicular under non-uniform
        // scale; the inverted view matrix maps camera space back to world space.
        this.effect.Parameters[ResourceStrings4.GetString(-194609097)].SetValue(Matrix.Transpose(Matrix.Invert(this.GetWorldMatrix())));
        this.effect.Parameters[ResourceStrings4.GetString(-194609069)].SetValue(Matrix.Invert(context.View));

        if (picking)
        {
            // In picking mode lighting is off and blending is opaque, so each pixel keeps the
            // shape's exact color.
            this.effect.Parameters[ResourceStrings4.GetString(-194609051)].SetValue(false);
            context.GraphicsDevice.SetBlendState(context.GraphicsDevice.BlendStates.Opaque);
        }
        else
        {
            this.effect.Parameters[ResourceStrings4.GetString(-194609051)].SetValue(this.UseLighting);
            this.effect.Parameters[ResourceStrings4.GetString(-194609013)].SetValue(context.Light.Position);
            // Diffuse and ambient add up to one per channel: an ambient intensity of 0.3 gives
            // diffuse (0.7, 0.7, 0.7, 1) and ambient (0.3, 0.3, 0.3, 1).
            this.effect.Parameters[ResourceStrings4.GetString(-194608998)].SetValue(new Vector4(new Vector3(1.0f - context.Light.AmbientLightIntensity), 1.0f));
            this.effect.Parameters[ResourceStrings4.GetString(-194608981)].SetValue(new Vector4(new Vector3(context.Light.AmbientLightIntensity), 1.0f));
            this.effect.Parameters[ResourceStrings4.GetString(-194608962)].SetValue(0.1f);

            context.GraphicsDevice.SetBlendState(context.GraphicsDevice.BlendStates.NonPremultiplied);
        }
        context.GraphicsDevice.SetRasterizerState(RasterizerState);
        context.GraphicsDevice.SetDepthStencilState(context.GraphicsDevice.DepthStencilStates.Default, 0);
        context.GraphicsDevice.SetVertexInputLayout(inputLayout);
        context.GraphicsDevice.SetVertexBuffer<VertexPositionNormalColorTexture>(0, vertexBuffer, 0);
        // The instance data is bound as an effect resource, not as a second vertex stream.
        this.effect.Parameters[ResourceStrings4.GetString(-194608946)].SetResource(instanceBuffer);
        this.effect.CurrentTechnique.Passes[0].Apply();
        // This draw is non-indexed: each instance reads vertices.Length vertices straight from the
        // buffer as a triangle list.
        context.GraphicsDevice.DrawInstanced(PrimitiveType.TriangleList, vertices.Length, instanceCount, 0, 0);
        this.effect.CurrentTechnique.Passes[0].UnApply(false);
        // Unbinding keeps later draws from inheriting this vertex buffer.
        context.GraphicsDevice.ResetVertexBuffers();
    }
    #endregion

    /// <summary>
    /// Matrix is sixteen floats (64 bytes) and Color adds four more, so each instance is 80 bytes.
    /// </summary>
    public struct InstanceData
    {
        public Matrix Transform;
        public Vector4 Color;

        public static VertexElement[] VertexElements
        {
            get
            {
                // Five float4 texture coordinates, numbered 1 to 5, at offsets 0, 16, 32, 48 and
                // 64: the four rows of Transform followed by Color.
                return new[]
                {
                    VertexElement.TextureCoordinate<Vector4>(1, 0),
                    VertexElement.TextureCoordinate<Vector4>(2, 16),
                    VertexElement.TextureCoordinate<Vector4>(3, 32),
                    VertexElement.TextureCoordinate<Vector4>(4, 48),
                    VertexElement.TextureCoordinate<Vector4>(5, 64)
                };
            }
        }

        public static int SizeInBytes
        {
            get
            {
                return Marshal.SizeOf(typeof(InstancedShapePrimitive.InstanceData));
            }
        }
    }
}
