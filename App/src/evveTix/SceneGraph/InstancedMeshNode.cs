/*
 * Draws many copies of one mesh with a single instanced draw call. LoadContent turns off culling,
 * passes the identity matrix to vkb, loads the effect, builds the vertex buffer vjx from vjw and
 * vjv, and creates the input layout vjy. Subclasses pass an instance buffer and count to
 * DrawInstances. DrawInstances sets the matrix and lighting parameters, binds render state and
 * buffers, draws, then unbinds. LoadContent must run before DrawInstances, because effect, vjx and
 * vjy stay null until it does.
 */
namespace evveTix.SceneGraph
{
    using evveTix;
    using evveTix.GraphicsEngine;
    using SharpDX;
    using SharpDX.Toolkit.Graphics;
    using System;
    using System.Runtime.InteropServices;

    public abstract class InstancedMeshNode : bjv
    {
        private SharpDX.Toolkit.Graphics.Effect effect;
        protected SharpDX.Toolkit.Graphics.Buffer<int> indexBuffer;

        public override void LoadContent(bgn context)
        {
            // Stored in luu and applied on every draw, so both faces of each triangle are
            // rendered.
            this.luu = context.GraphicsDevice.RasterizerStates.CullNone;
            this.vkb(Matrix.Identity);
            this.effect = ((bfj) context.Content).uao(ResourceLookup.tid(913219046));
            this.vjx = bfj.uaw<VertexPositionNormalColorTexture>(context.GraphicsDevice, this.vjw, this.vjv);
            // Slot 0 describes the per-vertex data and slot 1 describes InstanceData.
            VertexBufferLayout[] layouts = new VertexBufferLayout[] { bfj.ubg(0, VertexPositionNormalColorTexture.VertexElements, 0), bfj.ubg(1, InstancedMeshNode.InstanceData.VertexElements, 1) };
            this.vjy = bfj.ubd(layouts);
        }

        protected override void UnloadContent()
        {
            // The null checks let unload run when loading did not complete; indexBuffer is only
            // disposed if a subclass assigned it.
            if (this.indexBuffer != null)
            {
                this.indexBuffer.Dispose();
            }
            if (this.effect != null)
            {
                this.effect.Dispose();
            }
            if (this.vjx != null)
            {
                this.vjx.Dispose();
            }
            base.UnloadContent();
        }

        protected virtual void DrawInstances(bgn context, SharpDX.Toolkit.Graphics.Buffer instanceBuffer, int instanceCount, bool unlit)
        {
            this.effect.Parameters[ResourceLookup.tid(913219023)].SetValue((this.luy() * context.View) * context.Projection);
            this.effect.Parameters[ResourceLookup.tid(913219035)].SetValue(this.luy());
            // The inverse transpose of the world matrix keeps normals perpendicular to surfaces
            // under non-uniform scale.
            this.effect.Parameters[ResourceLookup.tid(913218607)].SetValue(Matrix.Transpose(Matrix.Invert(this.luy())));
            // The inverted view matrix maps camera space to world space, and its translation is
            // the camera position.
            this.effect.Parameters[ResourceLookup.tid(913218611)].SetValue(Matrix.Invert(context.View));
            if (unlit)
            {
                this.effect.Parameters[ResourceLookup.tid(913218561)].SetValue<bool>(false);
                context.GraphicsDevice.SetBlendState(context.GraphicsDevice.BlendStates.Opaque);
            }
            else
            {
                this.effect.Parameters[ResourceLookup.tid(913218561)].SetValue<bool>(this.vka);
                this.effect.Parameters[ResourceLookup.tid(913218667)].SetValue<Vector3>(context.Light.Position);
                // The two colours always add up to 1 per channel: with an ambient intensity of 0.3
                // this one is (0.7,0.7,0.7,1) and the next is (0.3,0.3,0.3,1).
                this.effect.Parameters[ResourceLookup.tid(913218682)].SetValue<Vector4>(new Vector4(new Vector3(1f - context.Light.AmbientLightIntensity), 1f));
                this.effect.Parameters[ResourceLookup.tid(913218635)].SetValue<Vector4>(new Vector4(new Vector3(context.Light.AmbientLightIntensity), 1f));
                this.effect.Parameters[ResourceLookup.tid(913218646)].SetValue<float>(0.1f);
                context.GraphicsDevice.SetBlendState(context.GraphicsDevice.BlendStates.NonPremultiplied);
            }
            context.GraphicsDevice.SetRasterizerState(this.luu);
            context.GraphicsDevice.SetDepthStencilState(context.GraphicsDevice.DepthStencilStates.Default, 0);
            context.GraphicsDevice.SetVertexInputLayout(this.vjy);
            context.GraphicsDevice.SetVertexBuffer<VertexPositionNormalColorTexture>(0, this.vjx, 0);
            // The instance data is bound as an effect resource, not as a vertex buffer.
            this.effect.Parameters[ResourceLookup.tid(913218726)].SetResource<SharpDX.Toolkit.Graphics.Buffer>(instanceBuffer);
            this.effect.CurrentTechnique.Passes[0].Apply();
            // This is a non-indexed triangle list of vjw.Length vertices per instance, so that
            // length should be a multiple of three.
            context.GraphicsDevice.DrawInstanced(PrimitiveType.TriangleList, this.vjw.Length, instanceCount, 0, 0);
            // Unapplying and resetting the vertex buffers keeps this node's bindings from leaking
            // into the next draw.
            this.effect.CurrentTechnique.Passes[0].UnApply(false);
            context.GraphicsDevice.ResetVertexBuffers();
        }

        public struct InstanceData
        {
            public Matrix Transform;
            public Vector4 Color;
            public static SharpDX.Toolkit.Graphics.VertexElement[] VertexElements
            {
                get
                {
                    // The four Matrix rows sit at byte offsets 0, 16, 32 and 48, and Color sits at
                    // 64, using texture-coordinate usage indices 1 to 5.
                    SharpDX.Toolkit.Graphics.VertexElement[] elements = new SharpDX.Toolkit.Graphics.VertexElement[] { SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<Vector4>(1, 0), SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<Vector4>(2, 0x10), SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<Vector4>(3, 0x20), SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<Vector4>(4, 0x30), SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<Vector4>(5, 0x40) };
                    return elements;
                }
            }
            /// <summary>
            /// Under sequential layout this is 64 bytes for the matrix plus 16 for the colour, 80
            /// in all.
            /// </summary>
            public static int SizeInBytes =>
                Marshal.SizeOf(typeof(InstancedMeshNode.InstanceData));
        }
    }
}
