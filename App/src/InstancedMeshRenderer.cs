/*
 * Draws one mesh many times with a single instanced draw call. LoadContent loads the mesh effect
 * and builds an input layout that pairs per-vertex data in slot 0 with per-instance InstanceData
 * in slot 1. DrawInstances sets the transform matrices, chooses opaque or alpha-blended lighting,
 * binds the caller's toon buffer and issues the draw. UnloadContent releases what LoadContent and
 * the instance buffer hold.
 */
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using cytaRia;
using evveTix.SceneGraph;

public abstract class InstancedMeshRenderer : ComponentBase2
{
    private Effect meshEffect;

    protected Buffer<int> instanceBuffer;

    public override void LoadContent(RenderContext context)
    {
        base.LoadContent(context);
        meshEffect = GraphicsFactory.LoadEffect(context.Content, "Materials/MeshMaterial");
        // Slot 0 carries mesh vertices, and slot 1 carries one InstanceData per drawn instance.
        VertexBufferLayout[] layouts = new VertexBufferLayout[2]
        {
            GraphicsFactory.CreateVertexBufferLayout(0, VertexPositionNormalColorTexture.VertexElements, 0),
            GraphicsFactory.CreateVertexBufferLayout(1, InstanceData.VertexElements, 1)
        };
        vertexInputLayout = GraphicsFactory.CreateVertexInputLayout(layouts);
    }

    protected override void UnloadContent()
    {
        // Disposes before base.UnloadContent so the derived resources are freed first.
        DisposableHelper.SafeDispose(instanceBuffer, meshEffect, vertexBuffer);
        base.UnloadContent();
    }

    protected virtual void DrawInstances(RenderContext context, Buffer toonBuffer, int instanceCount, bool opaque)
    {
        EffectParameter effectParameter = meshEffect.Parameters["WorldViewProjection"];
        effectParameter.SetValue(GetWorld() * context.View * context.Projection);
        meshEffect.Parameters["World"].SetValue(GetWorld());
        // The inverse-transpose of the world matrix keeps normals perpendicular to surfaces under
        // non-uniform scaling.
        meshEffect.Parameters["WorldInverseTransposeMatrix"].SetValue(Matrix.Transpose(Matrix.Invert(GetWorld())));
        // The inverted view matrix is the camera-to-world transform, and its translation row is
        // the camera position.
        meshEffect.Parameters["EyePosition"].SetValue(Matrix.Invert(context.View));
        // The opaque path sets no lighting parameters, so the effect keeps whatever values it was
        // last given.
        if (opaque)
        {
            meshEffect.Parameters["singleColor"].SetValue(false);
            context.GraphicsDevice.SetBlendState(context.GraphicsDevice.BlendStates.Opaque);
        }
        else
        {
            meshEffect.Parameters["singleColor"].SetValue(singleColor);
            meshEffect.Parameters["LightPosition"].SetValue(context.Light.Position);
            // Ambient and diffuse split one intensity. For example, intensity 0.3 gives ambient
            // 0.7 and diffuse 0.3.
            meshEffect.Parameters["AmbientLight"].SetValue(new Vector4(new Vector3(1f - context.Light.AmbientLightIntensity), 1f));
            meshEffect.Parameters["diffuseLight"].SetValue(new Vector4(new Vector3(context.Light.AmbientLightIntensity), 1f));
            meshEffect.Parameters["fOffset"].SetValue(0.1f);
            context.GraphicsDevice.SetBlendState(context.GraphicsDevice.BlendStates.NonPremultiplied);
        }
        context.GraphicsDevice.SetRasterizerState(Rasterizer);
        context.GraphicsDevice.SetDepthStencilState(context.GraphicsDevice.DepthStencilStates.Default);
        context.GraphicsDevice.SetVertexInputLayout(vertexInputLayout);
        context.GraphicsDevice.SetVertexBuffer(0, vertexBuffer, 0);
        meshEffect.Parameters["Toon"].SetResource(toonBuffer);
        meshEffect.CurrentTechnique.Passes[0].Apply();
        // Draws vertices.Length vertices for each of instanceCount instances.
        context.GraphicsDevice.DrawInstanced(PrimitiveType.TriangleList, vertices.Length, instanceCount, 0, 0);
        meshEffect.CurrentTechnique.Passes[0].UnApply();
        // Clears the vertex bindings so later draws do not inherit this mesh's buffers.
        context.GraphicsDevice.ResetVertexBuffers();
    }

    /// <summary>
    /// Holds 80 bytes per instance: a 64-byte matrix followed by a 16-byte colour.
    /// </summary>
    public struct InstanceData
    {
        public Matrix Transform;

        public Vector4 Color;

        public static VertexElement[] VertexElements
        {
            get
            {
                // Texture coordinates 1 to 4 carry the four matrix rows at offsets 0, 16, 32 and
                // 48, and coordinate 5 carries the colour at offset 64.
                return new VertexElement[5]
                {
                    VertexElement.TextureCoordinate<Vector4>(1, 0),
                    VertexElement.TextureCoordinate<Vector4>(2, 16),
                    VertexElement.TextureCoordinate<Vector4>(3, 32),
                    VertexElement.TextureCoordinate<Vector4>(4, 48),
                    VertexElement.TextureCoordinate<Vector4>(5, 64)
                };
            }
        }

        public static int SizeInBytes => Marshal.SizeOf(typeof(InstanceData));
    }
}
