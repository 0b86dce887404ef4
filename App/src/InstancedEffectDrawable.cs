/*
 * Draws many copies of one mesh in a single instanced call. LoadContent loads the effect and
 * builds a two-slot input layout in wpy, with mesh vertex elements in slot 0 and InstanceData
 * elements in slot 1. DrawInstances fills the effect's matrix, lighting and texture parameters,
 * sets device state and issues the draw. UnloadContent disposes the effect and buffers.
 * LoadContent must run before DrawInstances, which depends on _effect and wpy.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Toolkit.Graphics;

public abstract class InstancedEffectDrawable : Drawable
{
    private Effect _effect;
    protected Buffer<int> indexBuffer;

    /// <summary>
    /// Loads the effect file to use and builds the vertex input layout.
    /// </summary>
    public override void LoadContent(RenderContext services)
    {
        base.LoadContent(services);

        _effect = BufferFactory.tws(services.Content, ResourceStrings.pxg(1110981301));
        var layouts = new VertexBufferLayout[2];
        // Slot 0 takes the per-vertex elements with a last argument of 0; slot 1 takes the
        // instance elements with a last argument of 1.
        layouts[0] = BufferFactory.txk(0, evveTix.SceneGraph.VertexPositionNormalColorTexture.VertexElements, 0);
        layouts[1] = BufferFactory.txk(1, InstanceData.VertexElements, 1);
        wpy = BufferFactory.txh(layouts);
    }

    protected override void UnloadContent()
    {
        // Disposal happens before base.UnloadContent runs.
        cytaRia.DisposableHelper.SafeDispose(new object[] { indexBuffer, _effect, wpx });
        base.UnloadContent();
    }

    /// <summary>
    /// Draws the given number of instances, lit and blended, or opaque and unlit when drawing a wireframe.
    /// </summary>
    protected virtual void DrawInstances(RenderContext services, SharpDX.Toolkit.Graphics.Buffer texture, int instanceCount, bool drawWireframe)
    {
        _effect.Parameters[ResourceStrings.pxg(1110981262)].SetValue(vgr() * services.View * services.Projection);

        _effect.Parameters[ResourceStrings.pxg(1110981218)].SetValue(vgr());
        // Inverse transpose of vgr(), the usual matrix for transforming normals so that
        // non-uniform scaling keeps them perpendicular to surfaces.
        _effect.Parameters[ResourceStrings.pxg(1110981230)].SetValue(Matrix.Transpose(Matrix.Invert(vgr())));
        _effect.Parameters[ResourceStrings.pxg(1110981194)].SetValue(Matrix.Invert(services.View));

        if (drawWireframe)
        {
            // In wireframe, this flag is forced false and blending is opaque; the lighting
            // parameters keep whatever values a previous draw set.
            _effect.Parameters[ResourceStrings.pxg(1110981212)].SetValue(false);
            services.GraphicsDevice.SetBlendState(services.GraphicsDevice.BlendStates.Opaque);
        }
        else
        {
            _effect.Parameters[ResourceStrings.pxg(1110981212)].SetValue(wqa);
            _effect.Parameters[ResourceStrings.pxg(1110981170)].SetValue(services.Light.Position);
            // Two complementary colours: with AmbientLightIntensity 0.3, this one is (0.7, 0.7,
            // 0.7, 1) and the next is (0.3, 0.3, 0.3, 1).
            _effect.Parameters[ResourceStrings.pxg(1110981121)].SetValue(new Vector4(new Vector3(1 - services.Light.AmbientLightIntensity), 1));
            _effect.Parameters[ResourceStrings.pxg(1110981138)].SetValue(new Vector4(new Vector3(services.Light.AmbientLightIntensity), 1));
            _effect.Parameters[ResourceStrings.pxg(1110982117)].SetValue(0.1f);
            services.GraphicsDevice.SetBlendState(services.GraphicsDevice.BlendStates.NonPremultiplied);
        }
        services.GraphicsDevice.SetRasterizerState(vgo);

        services.GraphicsDevice.SetDepthStencilState(services.GraphicsDevice.DepthStencilStates.Default);

        services.GraphicsDevice.SetVertexInputLayout(wpy);

        services.GraphicsDevice.SetVertexBuffer(0, wpx);

        _effect.Parameters[ResourceStrings.pxg(1110982133)].SetResource(texture);

        _effect.CurrentTechnique.Passes[0].Apply();

        // A non-indexed draw of wpw.Length vertices per instance, repeated instanceCount times.
        services.GraphicsDevice.DrawInstanced(SharpDX.Toolkit.Graphics.PrimitiveType.TriangleList, wpw.Length, instanceCount, 0, 0);

        _effect.CurrentTechnique.Passes[0].UnApply();

        // Clears the vertex buffer bindings so later draws do not inherit wpx.
        services.GraphicsDevice.ResetVertexBuffers();
    }

    /// <summary>
    /// To send the instance data in one step (to achieve maximum performance) this 
    /// instance data structure is used to hold all instance data in one element.
    /// </summary>
    public struct InstanceData
    {
        public Matrix Transform;

        public Vector4 Color;

        /// <summary>
        /// Vertex elements describing this specific structure
        /// </summary>
        public static VertexElement[] VertexElements
        {
            get
            {
                // The 80-byte struct is split into five four-float elements, TEXCOORD1 to
                // TEXCOORD5. The four rows of Transform sit at offsets 0, 16, 32 and 48, and Color
                // sits at 64. Each get builds a new array.
                return new[] { 
                VertexElement.TextureCoordinate<Vector4>(1, 0),
                VertexElement.TextureCoordinate<Vector4>(2, 16),
                VertexElement.TextureCoordinate<Vector4>(3, 32),
                VertexElement.TextureCoordinate<Vector4>(4, 48),
                VertexElement.TextureCoordinate<Vector4>(5, 64),
            };
            }
        }

        public static int SizeInBytes
        {
            get { return Marshal.SizeOf(typeof(InstanceData)); }
        }
    }
}
