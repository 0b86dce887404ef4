/*
 * Draws a textured unit quad that shows a color texture, optionally alpha-blended with a second
 * texture and optionally recolored from a depth texture. UpdateSourceTexture and
 * ApplyDepthCorrection set _depthShiftsTexture, which DrawTextured binds. The GPU passes are
 * created lazily at the incoming texture size, using the content manager stored by ApplyDefaults,
 * so ApplyDefaults must run before a pass is needed. ComputeProjection gives the world matrix that
 * stretches the quad across the camera's view at a chosen distance.
 */
using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;
using velveMex;
using evveTix.Optics;
using SharpDX.Toolkit.Content;
using ContentManager = SharpDX.Toolkit.Content.ContentManager;

public sealed class DepthColorRenderer : ShapePrimitive
{
	private ContentManager _content;
	/// <summary>
	/// Texture the quad shows; replaced by each update and may be null.
	/// </summary>
	private Texture2DBase _depthShiftsTexture;

	private AlphaBlendPass _ddcAnalysisPipeline;

	private ColorizedDepthEffect _ddcTexturesCalculationPipeline;

	private bool _useReferenceCorrection;

	private bool _showColorShiftsMeasurements;


	/// <summary>
	/// Vertices are immutable because the quad geometry never changes; the node starts hidden and
	/// unlit.
	/// </summary>
	public DepthColorRenderer() : base(SharpDX.Direct3D11.ResourceUsage.Immutable)
	{
		Visible = false;
		UseLighting = false;
	}

	public bool IsEnabled()
	{
		return _useReferenceCorrection;
	}

	public void SetEnabled(bool value)
	{
		_useReferenceCorrection = value;
	}

	public void ApplyDepthCorrection(Texture2DBase ir, Texture2DBase zC, 
		Texture2DBase zD, IDepthToColorApproximation depthToColorApproximation, IDepthCorrectionShiftsTable depthCorrectionShifts)
	{
		// The blended result must exist first, because Colorize takes it as input and its output
		// replaces it.
		UpdateSourceTexture(ir, zC);
		// Colorization runs only while enabled and with both a current texture and a zD texture.
		if (IsEnabled() && _depthShiftsTexture != null && zD != null)
		{
			CheckDdcTexturesCalculationPipeline(zD.Width, zD.Height);
			_ddcTexturesCalculationPipeline.UpdateShiftsTable(depthCorrectionShifts);
			_depthShiftsTexture = _ddcTexturesCalculationPipeline.Colorize(zD, 
				_depthShiftsTexture, depthToColorApproximation);
		}
	}

	public void UpdateSourceTexture(Texture2DBase colorTexture, Texture2DBase depthShiftsTexture)
	{
		// If either input is null, no blending happens and the color texture, possibly null, is
		// shown directly.
		if (colorTexture != null && depthShiftsTexture != null)
		{
			CheckDdcAnalysisPipeline(colorTexture.Width, colorTexture.Height);
			_depthShiftsTexture = _ddcAnalysisPipeline.BlendTextures(colorTexture, depthShiftsTexture);
		}
		else
		{
			_depthShiftsTexture = colorTexture;
		}
	}

	public override void ApplyDefaults(Scene2 w)
	{
		base.ApplyDefaults(w);
		_content = w.Content;
	}

	private void CheckDdcAnalysisPipeline(int width, int height)
	{
		// Recreates the pass when it is missing or the texture size changed, disposing the old one
		// first.
		if (_ddcAnalysisPipeline == null || _ddcAnalysisPipeline.GetWidth() != width || _ddcAnalysisPipeline.GetHeight() != height)
		{
			cytaRia.DisposableHelper.SafeDispose(_ddcAnalysisPipeline);
			_ddcAnalysisPipeline = new AlphaBlendPass(_content, width, height);
		}
	}

	private void CheckDdcTexturesCalculationPipeline(int width, int height)
	{
		if (_ddcTexturesCalculationPipeline == null || _ddcTexturesCalculationPipeline.GetWidth() != width || _ddcTexturesCalculationPipeline.GetHeight() != height)
		{
			cytaRia.DisposableHelper.SafeDispose(_ddcTexturesCalculationPipeline);
			_ddcTexturesCalculationPipeline = new ColorizedDepthEffect(_content, 
				PixelFormats2.Rgba32Float, 
				width, height);
		}
	}

	protected override void ReleaseResources()
	{
		cytaRia.DisposableHelper.SafeDispose(_ddcAnalysisPipeline, _ddcTexturesCalculationPipeline);
		base.ReleaseResources();
	}

	public static Matrix ComputeProjection(Scene2 scene, float z)
	{
		return ComputeProjection(scene, z, scene.DefaultCamera);
	}

	public static Matrix ComputeProjection(Scene2 scene, float z, Camera camera)
	{
		// Finds the world point z units in front of the camera, projects it to get its viewport
		// depth, then unprojects the two opposite viewport corners at that depth.
		var worldCoordinates = Vector3.TransformCoordinate(new Vector3(0, 0, -z), camera.Transform);

		var viewPort = scene.GraphicsDevice.Viewport;
		float tmpZ = viewPort.Project(worldCoordinates, camera.Projection, camera.View, Matrix.Identity).Z;

		viewPort = scene.GraphicsDevice.Viewport;
		Vector3 vec = viewPort.Unproject(new Vector3(0, 0, tmpZ), camera.Projection, camera.View, Matrix.Identity);

		viewPort = scene.GraphicsDevice.Viewport;
		Vector3 vec2 = viewPort.Unproject(new Vector3(scene.GraphicsDevice.Viewport.Width, scene.GraphicsDevice.Viewport.Height, tmpZ), camera.Projection, camera.View, Matrix.Identity);

		Matrix invertedRotation = Matrix.Invert(camera.RotationTransform);
		// The corner difference, rotated back into the camera frame and made positive, gives the
		// visible width and height at distance z.
		Vector3 vec3 = vec - vec2;
		vec3 = Vector3.TransformCoordinate(vec3, invertedRotation);
		vec3.X = Math.Abs(vec3.X);
		vec3.Y = Math.Abs(vec3.Y);

		var scaling = Matrix.Scaling(vec3.X, vec3.Y, 1);

		// The unit quad spans 0..1, so scaling then shifting by -0.5 centers it. A
		// PrincipalPoint.X of 1 makes the X offset 0, so the quad spans 0..w instead of -w/2..w/2.
		var translation = Matrix.Translation(
			new Vector3((-0.5f + 0.5f * camera.PrincipalPoint.X) * vec3.X, (-0.5f + 0.5f * camera.PrincipalPoint.Y) * vec3.Y, -z));

		return scaling * translation * camera.Transform;
	}

	public bool IsDoubleSided()
	{
		return _showColorShiftsMeasurements;
	}

	public void SetDoubleSided(bool value)
	{
		_showColorShiftsMeasurements = value;
	}

	public override void Render(Scene2 w)
	{
		// Draws with culling off only when both sides are requested and the quad is not fully
		// transparent.
		if (IsDoubleSided() && GetOpacity() > 0)
		{
			RasterizerState = w.GraphicsDevice.RasterizerStates.CullNone;
			base.Render(w);
		}
	}

	public override void Prepare(Scene2 w)
	{
		effect.Alpha = GetOpacity();
		RasterizerState = w.GraphicsDevice.RasterizerStates.CullBack;
		DrawTextured(w);
	}

	public void DrawFront(Scene2 w)
	{
		// Front-face pass caps alpha at 0.5 so it never draws more opaque than half.
		effect.Alpha = System.Math.Min(GetOpacity(), 0.5f);
		RasterizerState = w.GraphicsDevice.RasterizerStates.CullFront;
		DrawTextured(w);
	}

	private void DrawTextured(Scene2 w)
	{
		if (GetOpacity() > 0)
		{
			effect.Texture = _depthShiftsTexture;
			effect.VertexColorEnabled = false;
			effect.DiffuseColor = Color.White.ToVector4();
			effect.TextureEnabled = true;
			effect.LightingEnabled = false;
			w.GraphicsDevice.SetBlendState(w.GraphicsDevice.BlendStates.AlphaBlend);
			ApplyEffectAndDraw(w);
		}
	}

	protected override evveTix.SceneGraph.VertexPositionNormalColorTexture[] CreateVertices()
	{
		// Two triangles covering the unit square at z=0; V is flipped so the top edge (y=1)
		// samples texture row 0.
		var vertices = new evveTix.SceneGraph.VertexPositionNormalColorTexture[6];
		var topLeft = new Vector3(0, 1, 0);
		var topRight = new Vector3(1, 1, 0);
		var bottomLeft = new Vector3(0, 0, 0);
		var bottomRight = new Vector3(1, 0, 0);
		var uvA = new Vector2(0, 0);
		var uvB = new Vector2(1, 0);
		var uvC = new Vector2(0, 1);
		var uvD = new Vector2(1, 1);
		vertices[0].Position = topLeft;
		vertices[0].TextureCoordinate = uvA;
		vertices[1].Position = topRight;
		vertices[1].TextureCoordinate = uvB;
		vertices[2].Position = bottomRight;
		vertices[2].TextureCoordinate = uvD;
		vertices[3].Position = topLeft;
		vertices[3].TextureCoordinate = uvA;
		vertices[4].Position = bottomRight;
		vertices[4].TextureCoordinate = uvD;
		vertices[5].Position = bottomLeft;
		vertices[5].TextureCoordinate = uvC;
		return vertices;
	}
}
