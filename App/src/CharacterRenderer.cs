/*
 * Renders batches of skinned characters with one effect. ApplyAppearance draws the actor's skin
 * through skinRenderer, hands the result to SkinningFilter and builds a palette-encoded diffuse
 * texture. Per frame, UpdateSkinning transforms the poses and feeds position, normal and UV-shift
 * textures to effectParams. DrawSingle or DrawCameras then fills the per-camera arrays and binds
 * buffers through PrepareDraw. DrawInstanced issues the indexed draws afterward. The mode setters
 * re-run UpdateTechnique, so the selected technique and normal generation always match the four
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using cytaRia;
using cytaRia.Imaging;
using evveTix.CharacterAnimation;
using evveTix.Rendering;
using evveTix.Skinning;
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class CharacterRenderer : IDisposable
{
	/// <summary>
	/// Supplies the per-instance primitive count that DrawInstanced uses to size each draw.
	/// </summary>
	private readonly SkinnedCharacter primaryMesh;

	private readonly SkinnedCharacter secondaryMesh;

	private readonly Effect effect;

	private readonly BatchRenderingEffectParams2 effectParams;

	private readonly GraphicsDevice device;

	protected readonly CameraSkinEffect UvShiftSource;

	public readonly ActorColorScheme ActorLoader;

	private bool showBackground;

	private bool xorMode;

	private bool depthOnly;

	private bool simpleZMode;

	/// <summary>
	/// Its length is the vertex count of one instance, used as the base-vertex step between
	/// instances in DrawInstanced.
	/// </summary>
	private readonly VertexData[] vertexData;

	private readonly CharacterRenderer.Vertex2[] vertices;

	private readonly Buffer<CharacterRenderer.Vertex2> vertexBuffer;

	private readonly ushort[] indices;

	private readonly ushort[] batchIndices;

	private readonly Buffer<ushort> indexBuffer;

	private readonly VertexInputLayout inputLayout;

	private readonly Vector4[] vectors;

	private readonly Texture2D defaultUvShiftTexture;

	private Texture2DBase diffuseTexture;

	private readonly int sizeX;

	private readonly int sizeY;

	public readonly Character3D PrimaryCharacter;

	public readonly Character3D SecondaryCharacter;

	public readonly BatchSkinningFilter SkinningFilter;

	private readonly SkinDeformationRenderer skinRenderer;

	private readonly PaletteEncoder paletteEncoder;

	/// <summary>
	/// These three arrays are shared by DrawSingle and DrawCameras. DrawSingle writes only slot 0,
	/// while DrawCameras writes one slot per camera, so their length bounds the usable camera
	/// count.
	/// </summary>
	private readonly Matrix[] viewProjections;

	private readonly Vector3[] cameraPositions;

	private readonly Vector3[] cameraDirections;

	/// <summary>
	/// Largest number of instances drawn by one DrawIndexed call.
	/// </summary>
	private readonly int maxInstances;

	public float GetAlpha()
	{
		return effectParams.Alpha.Value;
	}

	public void SetAlpha(float v)
	{
		effectParams.Alpha.Value = v;
	}

	public float GetSaturation()
	{
		return effectParams.Saturation.Value;
	}

	public void SetSaturation(float v)
	{
		effectParams.Saturation.Value = v;
	}

	public Vector3 GetLightPosition()
	{
		return effectParams.LightPosition.Value;
	}

	public void SetLightPosition(Vector3 lightPosition)
	{
		effectParams.LightPosition.Value = lightPosition;
	}

	public float GetAmbientLevel()
	{
		// Only the red channel is read, because SetAmbientLevel always writes equal gray channels.
		return effectParams.AmbientLightColor.Value.ToVector4().X;
	}

	/// <summary>
	/// Ambient and diffuse levels always sum to one per channel. For example, 0.3 gives ambient
	/// gray 0.3 and diffuse gray 0.7. Color stores bytes, so a later read returns the level
	/// quantized to 1/255 steps.
	/// </summary>
	public void SetAmbientLevel(float lightness)
	{
		effectParams.AmbientLightColor.Value = new Color(new Vector4(lightness, lightness, lightness, 1f));
		float num = 1f - lightness;
		effectParams.DiffuseLightColor.Value = new Color(new Vector4(num, num, num, 1f));
	}

	public Texture2DBase Background
	{
		get
		{
			return effectParams.BackgroundTexture.Value;
		}
		set
		{
			effectParams.BackgroundTexture.Value = value;
		}
	}

	public Texture2DBase Foreground
	{
		get
		{
			return effectParams.ForegroundTexture.Value;
		}
		set
		{
			effectParams.ForegroundTexture.Value = value;
		}
	}

	public Texture2DBase GetOtherCharactersTexture()
	{
		return effectParams.OtherCharactersTexture.Value;
	}

	public void SetOtherCharactersTexture(Texture2DBase value)
	{
		effectParams.OtherCharactersTexture.Value = value;
	}

	public bool GetShowBackground()
	{
		return showBackground;
	}

	/// <summary>
	/// Each mode setter stores its flag and then reselects the technique, so the order in which
	/// flags are set does not matter.
	/// </summary>
	public void SetShowBackground(bool value)
	{
		showBackground = value;
		UpdateTechnique();
	}

	public bool GetXorMode()
	{
		return xorMode;
	}

	public void SetXorMode(bool value)
	{
		xorMode = value;
		UpdateTechnique();
	}

	public bool GetDepthOnly()
	{
		return depthOnly;
	}

	public void SetDepthOnly(bool value)
	{
		depthOnly = value;
		UpdateTechnique();
	}

	public bool GetSimpleZMode()
	{
		return simpleZMode;
	}

	public void SetSimpleZMode(bool value)
	{
		simpleZMode = value;
		UpdateTechnique();
	}

	/// <summary>
	/// Releases every GPU resource this renderer owns, including the current palette texture and
	/// both meshes.
	/// </summary>
	public void Dispose()
	{
		diffuseTexture.Dispose();
		defaultUvShiftTexture.Dispose();
		vertexBuffer.Dispose();
		indexBuffer.Dispose();
		effect.Dispose();
		paletteEncoder.Dispose();
		SkinningFilter.Dispose();
		skinRenderer.Dispose();
		UvShiftSource.Dispose();
		primaryMesh.Dispose();
		secondaryMesh.Dispose();
	}

	/// <summary>
	/// simpleZMode takes priority over xorMode, and depthOnly then picks the depth variant. For
	/// example, xorMode plus depthOnly selects XORTechniqueZ. Normals are only produced when a
	/// shaded technique is chosen, so depth-only passes skip that work.
	/// </summary>
	private void UpdateTechnique()
	{
		if (simpleZMode)
		{
			effect.CurrentTechnique = effectParams.SimpleZTechnique;
			SkinningFilter.EnableNormals = false;
		}
		else if (xorMode)
		{
			if (depthOnly)
			{
				effect.CurrentTechnique = effectParams.XORTechniqueZ;
				SkinningFilter.EnableNormals = false;
			}
			else
			{
				effect.CurrentTechnique = effectParams.XORTechnique_FP;
				SkinningFilter.EnableNormals = true;
			}
		}
		else
		{
			effect.CurrentTechnique = (depthOnly ? effectParams.MainTechniqueZ : effectParams.MainTechnique);
			SkinningFilter.EnableNormals = !depthOnly;
		}
	}

	/// <summary>
	/// With a null list, CamerasCount falls back to 1 and UvShiftSource keeps its previous cameras,
	/// matching the single-camera path of DrawSingle.
	/// </summary>
	public void SetCameras(List<evveTix.Optics.Camera> cameras)
	{
		if (cameras != null)
		{
			UvShiftSource.UpdateCameras(cameras);
			effectParams.CamerasCount.Value = (uint)cameras.Count;
		}
		else
		{
			effectParams.CamerasCount.Value = 1u;
		}
	}

	/// <summary>
	/// Transform must run first, because the position, normal and UV-shift textures read below are
	/// its outputs for this set of skeletons.
	/// </summary>
	public void UpdateSkinning(PoseStore[] skeletons)
	{
		SkinningFilter.Transform(skeletons);
		effectParams.PositionsTexture.Value = SkinningFilter.GetTarget();
		effectParams.NormalsTexture.Value = SkinningFilter.GetTransformedNormals();
		Texture2DBase positions = SkinningFilter.AbsPoseBatch.GetTexture();
		Texture2DBase value = UvShiftSource.SetTexture(positions, skeletons.Length);
		effectParams.UVShiftTexture.Value = value;
	}

	public void DrawSingle(Matrix viewProj, Matrix distortionMap, Vector3 cameraPos, Vector3 cameraDir)
	{
		// The distortion matrix is applied after the view-projection. The UV-shift texture set by
		// UpdateSkinning is replaced with the default one for this single view.
		viewProjections[0] = viewProj * distortionMap;
		cameraPositions[0] = cameraPos;
		cameraDirections[0] = cameraDir;
		effectParams.UVShiftTexture.Value = defaultUvShiftTexture;
		PrepareDraw(viewProjections, cameraPositions, cameraDirections);
	}

	/// <summary>
	/// Matrices are built as View times Projection, following SharpDX's row-vector order. The loop
	/// count comes from cameras.Count.
	/// </summary>
	public void DrawCameras(List<evveTix.Optics.Camera> cameras, int camerasCount)
	{
		for (int i = 0; i < cameras.Count; i++)
		{
			viewProjections[i] = cameras[i].View * cameras[i].Projection;
			cameraPositions[i] = cameras[i].Position;
			cameraDirections[i] = cameras[i].Direction;
		}
		effectParams.UVShiftTexture.Value = UvShiftSource.GetTarget();
		PrepareDraw(viewProjections, cameraPositions, cameraDirections);
	}

	/// <summary>
	/// All parameter values are assigned before the first pass is applied, so that pass uses the
	/// current cameras and diffuse texture. Only pass 0 of the technique is applied.
	/// </summary>
	private void PrepareDraw(Matrix[] viewProj, Vector3[] cameraPos, Vector3[] cameraDir)
	{
		effectParams.ViewProjection.Value = viewProj;
		effectParams.CameraPosition.Value = cameraPos;
		effectParams.CameraDirection.Value = cameraDir;
		effectParams.DiffuseTexture.Value = diffuseTexture;
		device.SetVertexInputLayout(inputLayout);
		device.SetIndexBuffer(indexBuffer, false, 0);
		device.SetVertexBuffer(vertexBuffer);
		effect.CurrentTechnique.Passes[0].Apply();
	}

	/// <summary>
	/// Splits the instances into batches of maxInstances. For example, with maxInstances 64 and
	/// count 150, ceil(150/64) gives 3 batches of 64, 64 and 22 instances. These start at start,
	/// start+64 and start+128. Each batch draws from index 0, and the base vertex shifts by
	/// vertexData.Length per instance. A count of zero yields no batches.
	/// </summary>
	public void DrawInstanced(int start, int count)
	{
		int num = maxInstances;
		int num2 = (int)Math.Ceiling((double)count / (double)num);
		for (int i = 0; i < num2; i++)
		{
			int start2 = start + num * i;
			int num3 = Math.Min(num, count - num * i);
			if (num3 > 0)
			{
				device.DrawIndexed(SharpDX.Toolkit.Graphics.PrimitiveType.TriangleList, primaryMesh.GetPrimitiveCount() * 3 * num3, 0, vertexData.Length * start2);
			}
		}
	}

	public void ResetBuffers()
	{
		device.ResetVertexBuffers();
	}

	/// <summary>
	/// The order matters here. The appearance is applied first, then the skin is rendered and
	/// uploaded, then proportions are copied from SecondaryCharacter into PrimaryCharacter, and
	/// finally a new palette texture replaces the diffuse texture.
	/// </summary>
	public void ApplyAppearance(ActorAppearance actorAppearance)
	{
		ActorLoader.ApplyAppearance(actorAppearance);
		RenderAppearance(actorAppearance);
		PrimaryCharacter.CopyProportionsFromPartiallyCompatibleCharacter(SecondaryCharacter);
		diffuseTexture = paletteEncoder.ApplyPalette();
		effectParams.DiffuseTexture.Value = diffuseTexture;
	}

	private void RenderAppearance(ActorAppearance act)
	{
		// The viewport is saved and restored, so the caller's viewport is back in place after the
		// skin pass.
		ViewportF viewport = device.Viewport;
		skinRenderer.DrawCharacter(act);
		SkinningFilter.UploadJointOffsets();
		SkinningFilter.Set(skinRenderer.GetTarget(), skinRenderer.GetOutputTarget());
		device.Viewport = viewport;
	}

	/// <summary>
	/// The four joint indices form one R32G32B32A32_UInt element at offset 0, and the texture
	/// coordinate follows at byte 16. This gives a 24-byte stride.
	/// </summary>
	private struct Vertex2
	{
		public uint JointIndex0;

		public uint JointIndex1;

		public uint JointIndex2;

		public uint JointIndex3;

		public Vector2 TextureCoordinate;

		public static SharpDX.Toolkit.Graphics.VertexElement[] Elements = new SharpDX.Toolkit.Graphics.VertexElement[2]
		{
			SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate(0, SharpDX.DXGI.Format.R32G32B32A32_UInt, 0),
			SharpDX.Toolkit.Graphics.VertexElement.TextureCoordinate<Vector2>(1, 16)
		};

		public static int GetStride()
		{
			return Marshal.SizeOf(typeof(Vertex2));
		}
	}
}
