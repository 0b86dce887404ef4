/*
 * Draws many skinned characters in one instanced call through a SharpDX Toolkit effect whose
 * parameters live in effectParams. ApplyAppearance prepares the deformation inputs and palette
 * texture for an actor. UpdateSkinning turns the current poses into position and normal textures.
 * Draw stores camera matrices, binds buffers and applies pass 0, and DrawInstances then issues the
 * draw against that bound state. Four flags pick the effect technique, and a technique change also
 * switches normal generation in the skinning filter. Samplers are cached per device under static
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using evveTix;
using evveTix.CharacterAnimation;
using evveTix.Optics;
using evveTix.Skinning;

public sealed partial class CharacterBatchRenderer2 : IDisposable {

	readonly SkinnedCharacter primaryCharacter;
	readonly SkinnedCharacter secondaryCharacter;

	readonly Effect effect;

	readonly BatchRenderingRefEffectParams effectParams;

	readonly GraphicsDevice device;

	/// <summary>
	/// Vertices carry only a texture coordinate; positions and normals reach the shader as textures
	/// set in UpdateSkinning.
	/// </summary>
	struct UvVertex {
		public static VertexElement[] Elements = new[] {
			VertexElement.TextureCoordinate<Vector2>(0, 0)
		};


		public Vector2 TexCoord;

		/// <summary>
		/// Two floats, so the stride is 8 bytes.
		/// </summary>
		static public int GetStride() {
			return Marshal.SizeOf(typeof(UvVertex));
		}
	}

	/// <summary>
	/// The per-camera arrays are filled by index, so a camera list passed to Draw must not be
	/// longer than they are.
	/// </summary>
	readonly int transformCount;
	readonly Matrix[] viewProjections;
	readonly Vector3[] cameraPositions;
	readonly Vector3[] cameraDirections;

	protected readonly CameraSkinEffect transformProcessor;
	public readonly ActorColorScheme actorLoader;

	bool backgroundVisible;
	bool xorEnabled;
	bool zPass;
	bool simpleMode;

	readonly VertexData[] vertexData;

	readonly UvVertex[] vertices;
	readonly SharpDX.Toolkit.Graphics.Buffer<UvVertex> vertexBuffer;

	readonly ushort[] sourceIndices;
	readonly ushort[] indices;
	readonly SharpDX.Toolkit.Graphics.Buffer<ushort> indexBuffer;

	readonly VertexInputLayout inputLayout;

	readonly Vector4[] palette;

	readonly SharpDX.Toolkit.Graphics.Texture2D defaultUvShiftTexture;
	Texture2DBase diffuseTexture;

	readonly int textureWidth;
	readonly int textureHeight;

	public readonly Character3D actorCharacter;
	public readonly Character3D referenceCharacter;
	public readonly BatchSkinningFilter skinningFilter;
	readonly SkinDeformationRenderer deformationRenderer;

	readonly PaletteEncoder paletteEncoder;

	public float GetAlpha() {
		return effectParams.Alpha.Value;
	}

	public void SetAlpha(float value) {
		effectParams.Alpha.Value = value;
	}

	public float GetSaturation() {
		return effectParams.Saturation.Value;
	}

	public void SetSaturation(float value) {
		effectParams.Saturation.Value = value;
	}

	public Vector3 GetLightPosition() {
		return effectParams.LightPosition.Value;
	}

	public void SetLightPosition(Vector3 value) {
		effectParams.LightPosition.Value = value;
	}

	/// <summary>
	/// Only the red channel is read; SetAmbientLevel keeps all three equal. Color stores 8-bit
	/// channels, so the value read back is rounded to steps of 1/255.
	/// </summary>
	public float GetAmbientLevel() {
		return effectParams.AmbientLightColor.Value.ToVector4().X;
	}

	/// <summary>
	/// Ambient and diffuse add up to 1 per channel: a level of 0.3 gives diffuse 0.7.
	/// </summary>
	public void SetAmbientLevel(float lightLevel) {
		effectParams.AmbientLightColor.Value = new Color(new Vector4(lightLevel, lightLevel, lightLevel, 1f));
		float value = 1f - lightLevel;
		effectParams.DiffuseLightColor.Value = new Color(new Vector4(value, value, value, 1f));
	}

	public Texture2DBase Background {
		get {
			return effectParams.BackgroundTexture.Value;
		}
		set {
			effectParams.BackgroundTexture.Value = value;
		}
	}

	public Texture2DBase Foreground {
		get {
			return effectParams.ForegroundTexture.Value;
		}
		set {
			effectParams.ForegroundTexture.Value = value;
		}
	}

	public Texture2DBase GetOtherCharactersTexture() {
		return effectParams.OtherCharactersTexture.Value;
	}

	public void SetOtherCharactersTexture(Texture2DBase value) {
		effectParams.OtherCharactersTexture.Value = value;
	}

	public bool IsBackgroundVisible() {
		return backgroundVisible;
	}

	/// <summary>
	/// Every flag setter re-runs UpdateTechnique so the current technique and normal generation
	/// follow the new flag at once.
	/// </summary>
	public void SetBackgroundVisible(bool value) {
		backgroundVisible = value;
		UpdateTechnique();
	}

	public bool IsXorEnabled() {
		return xorEnabled;
	}

	public void SetXorEnabled(bool value) {
		xorEnabled = value;
		UpdateTechnique();
	}

	public bool IsZPass() {
		return zPass;
	}

	public void SetZPass(bool value) {
		zPass = value;
		UpdateTechnique();
	}

	public bool IsSimpleMode() {
		return simpleMode;
	}

	public void SetSimpleMode(bool value) {
		simpleMode = value;
		UpdateTechnique();
	}

	public void Dispose() {
		diffuseTexture.Dispose();
		defaultUvShiftTexture.Dispose();
		vertexBuffer.Dispose();
		indexBuffer.Dispose();
		effect.Dispose();
		paletteEncoder.Dispose();
		skinningFilter.Dispose();
		deformationRenderer.Dispose();
		transformProcessor.Dispose();
		primaryCharacter.Dispose();
		secondaryCharacter.Dispose();
	}

	/// <summary>
	/// Precedence is simpleMode, then xorEnabled, then the main techniques. Normals are only
	/// generated for the non-Z techniques: xor with zPass gives XORTechniqueZ with normals off, and
	/// no flags give MainTechnique with normals on.
	/// </summary>
	void UpdateTechnique() {
		if (simpleMode) {
			effect.CurrentTechnique = effectParams.SimpleZTechnique;
			skinningFilter.EnableNormals = false;
			return;
		}
		if (xorEnabled) {
			if (zPass) {
				effect.CurrentTechnique = effectParams.XORTechniqueZ;
				skinningFilter.EnableNormals = false;
				return;
			}
			effect.CurrentTechnique = effectParams.XORTechnique_FP;
			skinningFilter.EnableNormals = true;
			return;
		}
		effect.CurrentTechnique = (zPass ? effectParams.MainTechniqueZ : effectParams.MainTechnique);
		skinningFilter.EnableNormals = !zPass;
	}

	/// <summary>
	/// With null, the transform processor keeps its previous cameras and the shader is told there
	/// is one.
	/// </summary>
	public void SetCameras(List<Camera> cameras) {
		if (cameras != null) {
			transformProcessor.UpdateCameras(cameras);
			effectParams.CamerasCount.Value = (uint)cameras.Count;
			return;
		}
		effectParams.CamerasCount.Value = 1u;
	}

	/// <summary>
	/// Skins the given poses and publishes the resulting position and normal textures. The UV shift
	/// texture built here for poses.Length characters lasts only until the next Draw, because both
	/// Draw overloads overwrite it.
	/// </summary>
	public void UpdateSkinning(PoseStore[] poses) {
		skinningFilter.Transform(poses);
		effectParams.PositionsTexture.Value = skinningFilter.GetTarget();
		effectParams.NormalsTexture.Value = skinningFilter.GetTransformedNormals();
		Texture2DBase texture = skinningFilter.AbsPoseBatch.GetLayerTargetC();
		Texture2DBase value = transformProcessor.SetTexture(texture, poses.Length);
		effectParams.UVShiftTexture.Value = value;
	}

	/// <summary>
	/// Fills only slot 0 and renders from camera 0 with the default UV shift texture; CamerasCount
	/// is left as SetCameras last set it.
	/// </summary>
	public void Draw(Matrix view, Matrix projection, Vector3 cameraPosition, Vector3 cameraDirection) {
		viewProjections[0] = view * projection;
		cameraPositions[0] = cameraPosition;
		cameraDirections[0] = cameraDirection;
		effectParams.UVShiftTexture.Value = defaultUvShiftTexture;
		effectParams.CameraIndex.Value = 0u;
		ApplyDrawState(viewProjections, cameraPositions, cameraDirections);
	}

	/// <summary>
	/// camIndex chooses which of the uploaded cameras the shader renders from and is not
	/// range-checked here. For example, two cameras with camIndex 1 fill slots 0 and 1 and render
	/// from the second.
	/// </summary>
	public void Draw(List<Camera> cameras, int camIndex) {
		for (int i = 0; i < cameras.Count; i++) {
			viewProjections[i] = cameras[i].View * cameras[i].Projection;
			cameraPositions[i] = cameras[i].Position;
			cameraDirections[i] = cameras[i].Direction;
		}
		effectParams.CameraIndex.Value = (uint)camIndex;
		effectParams.UVShiftTexture.Value = transformProcessor.GetTarget();
		ApplyDrawState(viewProjections, cameraPositions, cameraDirections);
	}

	/// <summary>
	/// Applying pass 0 last commits all parameter values set above, so a parameter changed
	/// afterwards needs another Apply before drawing.
	/// </summary>
	void ApplyDrawState(Matrix[] matrix, Vector3[] positions, Vector3[] directions) {
		effectParams.ViewProjection.Value = matrix;
		effectParams.CameraPosition.Value = positions;
		effectParams.CameraDirection.Value = directions;
		effectParams.DiffuseTexture.Value = diffuseTexture;
		device.SetVertexInputLayout(inputLayout);
		device.SetIndexBuffer(indexBuffer, false, 0);
		device.SetVertexBuffer(vertexBuffer, 0);
		effect.CurrentTechnique.Passes[0].Apply();
	}

	/// <summary>
	/// Each instance draws the full index list and relies on the layout and buffers bound by Draw.
	/// </summary>
	public void DrawInstances(int instanceCount) {
		device.DrawIndexedInstanced(PrimitiveType.TriangleList, indices.Length, instanceCount);
	}

	public void ResetBuffers() {
		device.ResetVertexBuffers();
	}

	/// <summary>
	/// Order matters: colours are applied first, then the deformation render feeds the skinning
	/// filter, then proportions are copied, and the palette encoder produces the diffuse texture
	/// last.
	/// </summary>
	public void ApplyAppearance(ActorAppearance actorAppearance) {
		actorLoader.ApplyAppearance(actorAppearance);
		RenderAppearance(actorAppearance);
		actorCharacter.CopyProportionsFromPartiallyCompatibleCharacter(referenceCharacter);
		diffuseTexture = paletteEncoder.ApplyPalette();
		effectParams.DiffuseTexture.Value = diffuseTexture;
	}

	/// <summary>
	/// The viewport is saved and restored so that any change made by the deformation pass doesn't
	/// carry into later draws.
	/// </summary>
	void RenderAppearance(ActorAppearance actorAppearance) {
		ViewportF viewport = device.Viewport;
		deformationRenderer.DrawCharacter(actorAppearance);
		skinningFilter.UploadJointOffsets();
		skinningFilter.Set(deformationRenderer.GetTarget(), deformationRenderer.GetOutputTarget());
		device.Viewport = viewport;
	}

	/// <summary>
	/// Identity-only keys under which each device caches one sampler per filter kind.
	/// </summary>
	static readonly object anisotropicSamplerKey = new object();
	static readonly object pointSamplerKey = new object();

	public static SharpDX.Toolkit.Graphics.SamplerState CreateAnisotropicSampler(GraphicsDevice device) {
		return GetOrCreateSampler(device, Filter.MinMagMipLinear, anisotropicSamplerKey);
	}

	public static SharpDX.Toolkit.Graphics.SamplerState CreatePointSampler(GraphicsDevice device) {
		return GetOrCreateSampler(device, Filter.MinMagMipPoint, pointSamplerKey);
	}

	/// <summary>
	/// One border-addressed sampler per device and key, made on first use.
	/// </summary>
	private static SharpDX.Toolkit.Graphics.SamplerState GetOrCreateSampler(GraphicsDevice device, Filter filter, object key) {
		// The factory carries the filter and device into the callback that GetSharedData runs when
		// the key has no entry yet.
		var factory = new SamplerFactory();
		factory.samplerFilter = filter;
		factory.device = device;
		return device.GetSharedData(key, factory.CreateSampler);
	}

	private sealed class SamplerFactory {
		public Filter samplerFilter;

		public GraphicsDevice device;

		internal SharpDX.Toolkit.Graphics.SamplerState CreateSampler(GraphicsDevice d) {
			// Starting from defaults keeps the fields not set below at their default values.
			SamplerStateDescription samplerStateDescription = SamplerStateDescription.Default();
			samplerStateDescription.Filter = samplerFilter;
			// Border addressing with a transparent black border makes samples outside 0..1 return
			// all zeros.
			samplerStateDescription.AddressU = TextureAddressMode.Border;
			samplerStateDescription.AddressV = TextureAddressMode.Border;
			samplerStateDescription.BorderColor = new Color4(0f, 0f, 0f, 0f);
			return GraphicsExtensions.CreateSamplerState(device, samplerStateDescription);
		}
	}
}
