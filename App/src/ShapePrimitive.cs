/*
 * Base for shapes drawn from one vertex array through a BasicEffect, with subclasses supplying
 * geometry via CreateVertices. The vertices, vertex buffer, input layout and effect must be set
 * before Render or Prepare runs, because both dereference them. Render draws the shape in one flat
 * picking colour with opaque blending. Prepare draws it with tint, opacity, optional lighting and
 * alpha blending. Both finish in ApplyEffectAndDraw, and ReleaseResources disposes the buffer and
 * the effect.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D11;
using evveTix;
using evveTix.SceneGraph;

using VPNCT = evveTix.SceneGraph.VertexPositionNormalColorTexture;
using VertexPositionNormalColorTexture = evveTix.SceneGraph.VertexPositionNormalColorTexture;


public abstract class ShapePrimitive : RenderableBase
{
	protected readonly ResourceUsage ResourceUsage;
	protected VPNCT[] vertices;
	protected Buffer<VPNCT> vertexBuffer;
	protected VertexInputLayout inputLayout;
	protected BasicEffect effect;

	public bool UseLighting;

	public ShapePrimitive(ResourceUsage resUsage = ResourceUsage.Immutable)
	{
		this.ResourceUsage = resUsage;
	}

	protected abstract VertexPositionNormalColorTexture[] CreateVertices();

	protected override void ReleaseResources()
	{
		if (this.vertexBuffer != null)
			this.vertexBuffer.Dispose();
		if (this.effect != null)
			this.effect.Dispose();
		base.ReleaseResources();
	}

	public override void Render(Scene2 cm3d)
	{
		// The scene returns a colour tied to this object, and the overload below paints the whole
		// shape in it with lighting, vertex colours and texturing off.
		Vector4 vector4 = cm3d.RegisterPickable(this);
		this.Render(cm3d, vector4);
	}

	public override void Render(Scene2 cm3d, Vector4 color)
	{
		this.effect.VertexColorEnabled = false;
		this.effect.DiffuseColor = color;
		this.effect.Alpha = 1f;
		this.effect.LightingEnabled = false;
		this.effect.TextureEnabled = false;
		cm3d.GraphicsDevice.SetBlendState(cm3d.GraphicsDevice.BlendStates.Opaque);
		this.ApplyEffectAndDraw(cm3d);
	}

	public override void Prepare(Scene2 cm3d)
	{
		this.effect.VertexColorEnabled = this.Visible;
		this.effect.DiffuseColor = this.Tint.ToVector4();
		this.effect.Alpha = this.GetOpacity();
		this.effect.TextureEnabled = false;
		this.ApplyLighting(cm3d);
		cm3d.GraphicsDevice.SetBlendState(cm3d.GraphicsDevice.BlendStates.AlphaBlend);
		this.ApplyEffectAndDraw(cm3d);
	}

	protected void ApplyLighting(Scene2 cm3d)
	{
		this.effect.EnableDefaultLighting();
           
            // This is set after EnableDefaultLighting, which switches lighting on, so UseLighting
            // decides the final state.
            this.effect.LightingEnabled = this.UseLighting;
		this.effect.AmbientLightColor = new Vector3(cm3d.Light.AmbientLightIntensity);
		this.effect.DirectionalLight0.Enabled = true;
		// Directional diffuse is white minus ambient, so the two add up to 1 in each channel; for
		// example, an ambient of 0.3 gives a diffuse of 0.7.
		this.effect.DirectionalLight0.DiffuseColor = Color.White.ToVector3() - this.effect.AmbientLightColor;
		this.effect.DirectionalLight0.SpecularColor = Color.Black.ToVector3();
		this.effect.DirectionalLight0.Direction = this.GetLightDirection(cm3d);
		this.effect.DirectionalLight1.Enabled = false;
		this.effect.DirectionalLight2.Enabled = false;
	}

	protected void ApplyEffectAndDraw(Scene2 cm3d)
	{
		cm3d.GraphicsDevice.SetDepthStencilState(cm3d.GraphicsDevice.DepthStencilStates.Default);
		cm3d.GraphicsDevice.SetRasterizerState(this.RasterizerState);
		this.effect.World = this.GetWorldMatrix();
		this.effect.View = cm3d.View;
		this.effect.Projection = cm3d.Projection;
		cm3d.GraphicsDevice.SetVertexBuffer<VertexPositionNormalColorTexture>(this.vertexBuffer);
		cm3d.GraphicsDevice.SetVertexInputLayout(this.inputLayout);
		// Draws the whole vertex array once per pass of every technique. The count comes from
		// vertices.Length, so it must match the bound buffer and be a multiple of three for a
		// triangle list.
		for (int index1 = 0; index1 < this.effect.Techniques.Count; ++index1)
		{
			for (int index2 = 0; index2 < this.effect.Techniques[index1].Passes.Count; ++index2)
			{
				this.effect.Techniques[index1].Passes[index2].Apply();
				cm3d.GraphicsDevice.Draw(PrimitiveType.TriangleList, this.vertices.Length);
				this.effect.Techniques[index1].Passes[index2].UnApply(false);
			}
		}
	}
}
