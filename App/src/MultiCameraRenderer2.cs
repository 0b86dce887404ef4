/*
 * Renders one image per camera into the slices of a float RGBA render-target array, one slice per
 * camera. For each camera, Render binds that camera's source texture, its eye basis and a lookup
 * texture, then draws into that camera's slice. The lookup texture is built from the
 * depth-to-camera-space table supplied by the callback. Lookup textures are created lazily and
 * re-uploaded only when the callback returns a different table object than last time.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;
using velveMex;
using zalleLixMath;
using evveTix.Optics;
using cytaRia;

public sealed class MultiCameraRenderer2 : RenderPass {
	public readonly int CameraCount;

	readonly EffectParameter Param_ViewIndex;
	readonly EffectParameter Param_Texture2DTable;
	readonly EffectParameter Param_DepthToCameraSpaceTable;
	readonly EffectParameter Param_EyePos;
	readonly EffectParameter Param_EyeDir, Param_EyeUp, Param_EyeRight;

	/// <summary>
	/// Holds one lookup texture per camera, each null until first needed.
	/// </summary>
	readonly Texture2DBase[] DepthToCameraSpaceTables;
	/// <summary>
	/// Holds the table object last uploaded for each camera, compared by reference to skip repeat
	/// uploads.
	/// </summary>
	readonly IDepthToCameraSpaceTable[] LastDepthToCameraSpaceTables;

	readonly Func<int, IDepthToCameraSpaceTable> GetDepthToCameraSpaceTable;

	/// <summary>
	/// The target size comes from the first camera. The base target is replaced by an array with
	/// CameraCount slices, cleared to zero, and effect parameters are looked up once and cached.
	/// </summary>
	public MultiCameraRenderer2(ContentManager content, List<Camera> cameras, Func<int, IDepthToCameraSpaceTable> getDepthToCameraSpaceTable) : base(content, ResourceStrings4.GetString(-194524999), PixelFormats2.Rgba32Float, cameras[0].ResolutionWidth, cameras[0].ResolutionHeight) {
		this.CameraCount = cameras.Count;
		this.GetDepthToCameraSpaceTable = getDepthToCameraSpaceTable;

		if (this.target != null) this.target.Dispose();
		target = GraphicsExtensions.CreateRenderTarget(device, bounds.Width, bounds.Height, PixelFormats2.Rgba32Float, TextureFlags.RenderTarget | TextureFlags.ShaderResource, CameraCount);
		device.Clear((SharpDX.Direct3D11.RenderTargetView)target, new Color4(0));
		targetViews[0] = target.RenderTargetView[ViewType.Single, 0, 0];

		effect.Parameters[ResourceStrings4.GetString(-194524968)].SetResource(device.SamplerStates.PointClamp);
		effect.Parameters[ResourceStrings4.GetString(-194524949)].SetResource(device.SamplerStates.PointWrap);
		effect.Parameters[ResourceStrings4.GetString(-194524943)].SetValue(TextureShiftWriter.DefaultScale);
		effect.Parameters[ResourceStrings4.GetString(-194524392)].SetValue(TextureShiftWriter.DefaultThreshold());
		Param_Texture2DTable = effect.Parameters[ResourceStrings4.GetString(-194524384)];
		Param_DepthToCameraSpaceTable = effect.Parameters[ResourceStrings4.GetString(-194524368)];
		Param_ViewIndex = effect.Parameters[ResourceStrings4.GetString(-194525033)];

		Param_EyePos = effect.Parameters[ResourceStrings4.GetString(-194524346)];
		Param_EyeDir = effect.Parameters[ResourceStrings4.GetString(-194524309)];
		Param_EyeUp = effect.Parameters[ResourceStrings4.GetString(-194524295)];
		Param_EyeRight = effect.Parameters[ResourceStrings4.GetString(-194524302)];

		LastDepthToCameraSpaceTables = new IDepthToCameraSpaceTable[CameraCount];
		DepthToCameraSpaceTables = new Texture2DBase[CameraCount];
	}
	/// <summary>
	/// A table whose size differs from the target is ignored, and nothing is bound for this call; a
	/// null table is uploaded as all zeros. Each entry's X and Y go into R and G of one pixel, with
	/// B and A left 0; e.g. two entries give [x0, y0, 0, 0, x1, y1, 0, 0].
	/// </summary>
	public void UpdateDepthTable(int viewIndex) {
		IDepthToCameraSpaceTable depthToCameraSpaceTable = GetDepthToCameraSpaceTable(viewIndex);
		if (depthToCameraSpaceTable != null && (depthToCameraSpaceTable.Width != bounds.Width || depthToCameraSpaceTable.Height != bounds.Height)) {
			return;
		}

		if (depthToCameraSpaceTable != LastDepthToCameraSpaceTables[viewIndex] || DepthToCameraSpaceTables[viewIndex] == null) {
			if (DepthToCameraSpaceTables[viewIndex] == null) {
				DepthToCameraSpaceTables[viewIndex] = GraphicsExtensions.CreateTextureArray(device, bounds.Width, bounds.Height, PixelFormats2.Rgba32Float, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
			}

			float[] table = new float[bounds.Width * bounds.Height * 4];
			if (depthToCameraSpaceTable != null) {
				Vector2d[] array = depthToCameraSpaceTable.AsArray;
				int adress = 0;
				for (int i = 0; i < array.Length; i++) {
					Vector2d xy = array[i];
					table[adress++] = (float)xy.X;
					table[adress++] = (float)xy.Y;
					adress += 2;
				}
			}

			DepthToCameraSpaceTables[viewIndex].SetData(table);
			LastDepthToCameraSpaceTables[viewIndex] = depthToCameraSpaceTable;
		}

		Param_DepthToCameraSpaceTable.SetResource(DepthToCameraSpaceTables[viewIndex]);
	}

	/// <summary>
	/// cameras.Count must not exceed CameraCount, since the per-camera arrays and target slices are
	/// sized by it, and textures needs an entry for each camera. The right vector is
	/// cross(direction, normalised up), normalised, while the direction is passed as given.
	/// </summary>
	public void Render(Texture2DBase[] textures, List<Camera> cameras) {
		Clear();
		for (int i = 0; i < cameras.Count; i++) {
			UpdateDepthTable(i);
			Camera camera = cameras[i];
			Param_Texture2DTable.SetResource(textures[i]);
			Param_ViewIndex.SetValue(i);
			Param_EyePos.SetValue(camera.Position);
			Vector3 wDir = camera.Direction;
			Vector3 wUp = camera.Up;
			wUp.Normalize();
			Vector3 wRight = Vector3.Cross(wDir, wUp);
			wRight.Normalize();
			Param_EyeDir.SetValue(wDir);
			Param_EyeUp.SetValue(wUp);
			Param_EyeRight.SetValue(wRight);
			BindTargets(new SharpDX.Direct3D11.RenderTargetView[] { target.RenderTargetView[ViewType.Single, i, 0] });
			device.SetBlendState(device.BlendStates.Default);
			depthBuffer.Draw(effect);
		}
		OnAfterRender();
	}

	/// <summary>
	/// Disposes each per-camera lookup texture after the base pass's resources.
	/// </summary>
	public override void Dispose() {
		base.Dispose();
		foreach (var item in DepthToCameraSpaceTables) {
			DisposableHelper.SafeDispose(item);
		}
	}
}
