/*
 * Draws many skinned characters in instanced batches and forwards look settings (alpha,
 * saturation, lighting, textures) to a shared effect parameter set. UpdateBatch runs the skinning
 * filter over per-instance poses and binds the resulting position, normal and UV shift textures.
 * ApplyAppearance rebuilds deformation, proportions and the palette texture for one appearance.
 * SetSingleView or SetCameraViews fills the camera arrays and, through ApplyViews, binds the
 * geometry buffers and layout that DrawInstanced then draws from in chunks. The four flags select
 * the effect technique through UpdateTechnique, which also turns the skinning filter's normal
 * output on or off.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using evveTix.Skinning;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;

public sealed class CharacterBatchRenderer : IDisposable
{
	public float GetAlpha()
	{
		return this.effectParams.Alpha.Value;
	}

	public void SetAlpha(float value)
	{
		this.effectParams.Alpha.Value = value;
	}

	public float GetSaturation()
	{
		return this.effectParams.Saturation.Value;
	}

	public void SetSaturation(float value)
	{
		this.effectParams.Saturation.Value = value;
	}

	public Vector3 GetLightPosition()
	{
		return this.effectParams.LightPosition.Value;
	}

	public void SetLightPosition(Vector3 value)
	{
		this.effectParams.LightPosition.Value = value;
	}

	/// <summary>
	/// Reads back only the red channel. Color stores bytes, so a value set through SetAmbientLight
	/// comes back rounded to a step of 1/255.
	/// </summary>
	public float GetAmbientLight()
	{
		return this.effectParams.AmbientLightColor.Value.ToVector4().X;
	}

	/// <summary>
	/// Ambient and diffuse are complementary grey levels. For example, 0.3 gives ambient (0.3, 0.3,
	/// 0.3, 1) and diffuse (0.7, 0.7, 0.7, 1), so the two sum to 1 for values in 0..1.
	/// </summary>
	public void SetAmbientLight(float value)
	{
		this.effectParams.AmbientLightColor.Value = new Color(new Vector4(value, value, value, 1f));
		float g = 1f - value;
		this.effectParams.DiffuseLightColor.Value = new Color(new Vector4(g, g, g, 1f));
	}

	public Texture2DBase Background
	{
		get
		{
			return this.effectParams.BackgroundTexture.Value;
		}
		set
		{
			this.effectParams.BackgroundTexture.Value = value;
		}
	}

	public Texture2DBase Foreground
	{
		get
		{
			return this.effectParams.ForegroundTexture.Value;
		}
		set
		{
			this.effectParams.ForegroundTexture.Value = value;
		}
	}

	public Texture2DBase GetOtherCharactersTexture()
	{
		return this.effectParams.OtherCharactersTexture.Value;
	}

	public void SetOtherCharactersTexture(Texture2DBase value)
	{
		this.effectParams.OtherCharactersTexture.Value = value;
	}

	public bool IsForegroundVisible()
	{
		return this.foregroundVisible;
	}

	/// <summary>
	/// Each flag setter recomputes the technique right away, so the effect matches the current flag
	/// combination after any single change.
	/// </summary>
	public void SetForegroundVisible(bool value)
	{
		this.foregroundVisible = value;
		this.UpdateTechnique();
	}

	public bool IsXorBlendEnabled()
	{
		return this.xorBlendEnabled;
	}

	public void SetXorBlendEnabled(bool value)
	{
		this.xorBlendEnabled = value;
		this.UpdateTechnique();
	}

	public bool IsZPassEnabled()
	{
		return this.zPassEnabled;
	}

	public void SetZPassEnabled(bool value)
	{
		this.zPassEnabled = value;
		this.UpdateTechnique();
	}

	public bool IsSimpleZEnabled()
	{
		return this.simpleZEnabled;
	}

	public void SetSimpleZEnabled(bool value)
	{
		this.simpleZEnabled = value;
		this.UpdateTechnique();
	}

	public void Dispose()
	{
		this.diffuseTexture.Dispose();
		this.defaultUvShiftTexture.Dispose();
		this.vertexBuffer.Dispose();
		this.indexBuffer.Dispose();
		this.effect.Dispose();
		this.paletteEncoder.Dispose();
		this.skinningFilter.Dispose();
		this.deformationRenderer.Dispose();
		this.cameraBuffer.Dispose();
		this.mesh.Dispose();
		this.secondaryMesh.Dispose();
	}

	/// <summary>
	/// Simple Z takes priority over XOR, which takes priority over main. Normals are enabled only
	/// for XOR without Z pass and for main without Z pass; every Z variant and simple Z turn them
	/// off.
	/// </summary>
	private void UpdateTechnique()
	{
		if (this.simpleZEnabled)
		{
			this.effect.CurrentTechnique = this.effectParams.SimpleZTechnique;
			this.skinningFilter.EnableNormals = false;
			return;
		}
		if (this.xorBlendEnabled)
		{
			if (this.zPassEnabled)
			{
				this.effect.CurrentTechnique = this.effectParams.XORTechniqueZ;
				this.skinningFilter.EnableNormals = false;
				return;
			}
			this.effect.CurrentTechnique = this.effectParams.XORTechnique_FP;
			this.skinningFilter.EnableNormals = true;
			return;
		}
		else
		{
			this.effect.CurrentTechnique = (this.zPassEnabled ? this.effectParams.MainTechniqueZ : this.effectParams.MainTechnique);
			this.skinningFilter.EnableNormals = !this.zPassEnabled;
			return;
		}
	}

	/// <summary>
	/// A null list leaves the camera buffer untouched and sets the count to 1, matching the single
	/// slot that SetSingleView fills.
	/// </summary>
	public void SetCameras(List<Camera> cameras)
	{
		if (cameras != null)
		{
			this.cameraBuffer.UpdateCameras(cameras);
			this.effectParams.CamerasCount.Value = (uint)cameras.Count;
			return;
		}
		this.effectParams.CamerasCount.Value = 1U;
	}

	/// <summary>
	/// Transform must run first so that GetTarget and GetTransformedNormals return this batch's
	/// results. The AbsPoseBatch texture then goes to the camera buffer together with the instance
	/// count to produce the UV shift texture.
	/// </summary>
	public void UpdateBatch(PoseStore[] poses)
	{
		this.skinningFilter.Transform(poses);
		this.effectParams.PositionsTexture.Value = this.skinningFilter.GetTarget();
		this.effectParams.NormalsTexture.Value = this.skinningFilter.GetTransformedNormals();
		Texture2DBase text = this.skinningFilter.AbsPoseBatch.obg();
		Texture2DBase text2 = this.cameraBuffer.SetTexture(text, poses.Length);
		this.effectParams.UVShiftTexture.Value = text2;
	}

	/// <summary>
	/// Writes only slot 0 of the camera arrays; higher slots keep whatever an earlier
	/// SetCameraViews wrote. The default UV shift texture replaces the one that UpdateBatch bound.
	/// </summary>
	public void SetSingleView(Matrix view, Matrix projection, Vector3 position, Vector3 direction)
	{
		this.viewProjections[0] = view * projection;
		this.cameraPositions[0] = position;
		this.cameraDirections[0] = direction;
		this.effectParams.UVShiftTexture.Value = this.defaultUvShiftTexture;
		this.ApplyViews(this.viewProjections, this.cameraPositions, this.cameraDirections);
	}

	/// <summary>
	/// cameras.Count must not exceed the length of the camera arrays, or the loop throws. Here the
	/// UV shift texture comes from the camera buffer's target rather than the default.
	/// </summary>
	public void SetCameraViews(List<Camera> cameras)
	{
		for (int i = 0; i < cameras.Count; i++)
		{
			this.viewProjections[i] = cameras[i].View * cameras[i].Projection;
			this.cameraPositions[i] = cameras[i].Position;
			this.cameraDirections[i] = cameras[i].Direction;
		}
		this.effectParams.UVShiftTexture.Value = this.cameraBuffer.GetTarget();
		this.ApplyViews(this.viewProjections, this.cameraPositions, this.cameraDirections);
	}

	/// <summary>
	/// The whole arrays are bound, not just the filled slots. DrawInstanced depends on the input
	/// layout, index buffer and vertex buffer bound here.
	/// </summary>
	private void ApplyViews(Matrix[] viewProjections, Vector3[] positions, Vector3[] directions)
	{
		this.effectParams.ViewProjection.Value = viewProjections;
		this.effectParams.CameraPosition.Value = positions;
		this.effectParams.CameraDirection.Value = directions;
		this.effectParams.DiffuseTexture.Value = this.diffuseTexture;
		this.device.SetVertexInputLayout(this.inputLayout);
		this.device.SetIndexBuffer(this.indexBuffer, false, 0);
		this.device.SetVertexBuffer<CharacterBatchRenderer.VertexData>(this.vertexBuffer, 0);
		this.effect.CurrentTechnique.Passes[0].Apply();
	}

	/// <summary>
	/// Splits the instances into draws of at most maxInstancesPerDraw, and each instance's vertices
	/// start at vertices.Length times its instance index. Example: with a limit of 64, first 10 and
	/// count 150, this makes 3 draws of 64, 64 and 22 instances, with base vertices 10, 74 and 138
	/// times vertices.Length. A count of 0 issues no draw, though pass 0 is still applied.
	/// </summary>
	public void DrawInstanced(int firstInstance, int instanceCount)
	{
		int num = this.maxInstancesPerDraw;
		int num2 = (int)Math.Ceiling((double)instanceCount / (double)num);
		this.effect.CurrentTechnique.Passes[0].Apply();
		for (int i = 0; i < num2; i++)
		{
			int num3 = firstInstance + num * i;
			int num4 = Math.Min(num, instanceCount - num * i);
			if (num4 > 0)
			{
				// The index count covers num4 copies of the mesh's triangles at 3 indices each,
				// always read from index 0.
				this.device.DrawIndexed(PrimitiveType.TriangleList, this.mesh.GetPrimitiveCount() * 3 * num4, 0, this.vertices.Length * num3);
			}
		}
	}

	public void ResetBuffers()
	{
		this.device.ResetVertexBuffers();
	}

	/// <summary>
	/// The builder applies the appearance before skinning is rebuilt from it, and proportions are
	/// copied afterwards. The palette texture is rebuilt last and replaces diffuseTexture, which
	/// Dispose later releases.
	/// </summary>
	public void ApplyAppearance(ActorAppearance appearance)
	{
		this.appearanceBuilder.ApplyAppearance(appearance);
		this.UpdateSkinning(appearance);
		this.targetCharacter.CopyProportionsFromPartiallyCompatibleCharacter(this.sourceCharacter);
		this.diffuseTexture = this.paletteEncoder.ApplyPalette();
		this.effectParams.DiffuseTexture.Value = this.diffuseTexture;
	}

	private void UpdateSkinning(ActorAppearance appearance)
	{
		// The viewport is saved and restored around the deformation draw so the caller's viewport
		// is unchanged afterwards.
		ViewportF viewport = this.device.Viewport;
		this.deformationRenderer.DrawCharacter(appearance);
		this.skinningFilter.UploadJointOffsets();
		this.skinningFilter.Set(this.deformationRenderer.GetTarget(), this.deformationRenderer.GetOutputTarget());
		this.device.Viewport = viewport;
	}

	private readonly int vertexCount;

	private readonly int indexCount;

	private readonly int atlasWidth;

	private readonly int atlasHeight;

	public readonly Character3D targetCharacter;

	public readonly Character3D sourceCharacter;

	public readonly BatchSkinningFilter skinningFilter;

	private readonly SkinDeformationRenderer deformationRenderer;

	private readonly PaletteEncoder paletteEncoder;

	private readonly Matrix[] viewProjections;

	private readonly Vector3[] cameraPositions;

	private readonly Vector3[] cameraDirections;

	/// <summary>
	/// Upper bound on instances per DrawIndexed call; it must be positive for the chunk arithmetic
	/// in DrawInstanced to work.
	/// </summary>
	private readonly int maxInstancesPerDraw;

	private readonly Texture2D defaultUvShiftTexture;

	private Texture2DBase diffuseTexture;

	private readonly global::VertexData[] vertices;

	private readonly CharacterBatchRenderer.VertexData[] batchVertices;

	private readonly Buffer<CharacterBatchRenderer.VertexData> vertexBuffer;

	private readonly ushort[] indices;

	private readonly ushort[] batchIndices;

	private readonly Buffer<ushort> indexBuffer;

	private readonly VertexInputLayout inputLayout;

	private readonly Vector4[] instanceData;

	private readonly GraphicsDevice device;

	private readonly Effect effect;

	private readonly SkinnedCharacter mesh;

	private readonly SkinnedCharacter secondaryMesh;

	private readonly BatchRenderingEffectParams2 effectParams;

	protected readonly CameraSkinEffect cameraBuffer;

	public readonly ActorColorScheme appearanceBuilder;

	private bool foregroundVisible;

	private bool xorBlendEnabled;

	private bool zPassEnabled;

	private bool simpleZEnabled;

	/// <summary>
	/// Batch vertex layout: the four bone indices are read as one R32G32B32A32_UInt texcoord at
	/// byte 0, and the UV as texcoord 1 at byte 16, for 24 bytes in all. The field order must match
	/// these offsets.
	/// </summary>
	private struct VertexData
	{
		public static int GetSizeInBytes()
		{
			return Marshal.SizeOf(typeof(CharacterBatchRenderer.VertexData));
		}

		public static VertexElement[] VertexElements = new VertexElement[]
		{
			VertexElement.TextureCoordinate(0, Format.R32G32B32A32_UInt, 0),
			VertexElement.TextureCoordinate<Vector2>(1, 16)
		};

		public uint BoneIndex0;

		public uint BoneIndex1;

		public uint BoneIndex2;

		public uint BoneIndex3;

		public Vector2 TexCoord;
	}
}
