/*
 * Renders character poses per camera in batches and gathers each batch's result into rows of one
 * tiled texture. DrawPoses uploads the poses and loops over cameras and batches. It draws each
 * batch on the shared path when ValidatePoses passes, or pose by pose otherwise, and writes the
 * result to a row derived from the camera and batch. OnPrepare builds the matching row-to-pose
 * index texture using the same row layout. The tile grid size per batch layer comes from
 * ComputeTilesX and ComputeTilesY.
 */
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;

public sealed class LayerBatchRenderer : MultiViewRenderer3
{
	private readonly int posesPerBatch;

	private readonly int batchCount;

	private readonly TiledTextureRenderer tiledRenderer;

	private readonly ColorWriteMaskFlags[] layerMasks;

	private readonly SharpDX.Toolkit.Graphics.BlendState[] layerBlendStates;
	/// <summary>
	/// Each blend state is disposed through SafeDispose before the base is disposed.
	/// </summary>
	protected override void Dispose()
	{
		tiledRenderer.Dispose();
		SharpDX.Toolkit.Graphics.BlendState[] states = layerBlendStates;
		foreach (SharpDX.Toolkit.Graphics.BlendState disposable in states)
		{
			cytaRia.DisposableHelper.SafeDispose(disposable);
		}
		base.Dispose();
	}

	/// <summary>
	/// The pixel format depends only on the session check: 8-bit unorm when it is false, 16-bit
	/// float when it is true.
	/// </summary>
	protected override PixelFormat ChooseFormat(int characterCount)
	{
		if (!GetSession().slf())
		{
			return PixelFormats2.Rgba8Unorm;
		}
		return PixelFormats2.Rgba16Float;
	}

	/// <summary>
	/// Together with ComputeTilesY, this gives a grid of a quarter of characterCount for 16 and up.
	/// For example, 64 gives 4 × 4 = 16 tiles, 512 gives 16 × 8 = 128, and 1 gives a single tile.
	/// Any other count throws NotSupportedException.
	/// </summary>
	protected override int ComputeTilesX(int characterCount)
	{
		switch (characterCount)
		{
		case 1:
			return 1;
		case 16:
			return 2;
		case 32:
			return 4;
		case 64:
			return 4;
		case 128:
			return 8;
		case 256:
			return 8;
		case 512:
			return 16;
		default:
			throw new System.NotSupportedException();
		}
	}

	protected override int ComputeTilesY(int characterCount)
	{
		switch (characterCount)
		{
		case 1:
			return 1;
		case 16:
			return 2;
		case 32:
			return 2;
		case 64:
			return 4;
		case 128:
			return 4;
		case 256:
			return 8;
		case 512:
			return 8;
		default:
			throw new System.NotSupportedException();
		}
	}

	protected override void DrawPoses(PoseStore[] poses, PoseSampler sampler)
	{
		bool valid = MultiViewRenderer3.ValidatePoses(poses);
		if (valid)
		{
			UploadPoses(poses);
		}
		else
		{
			ReuploadPoses(poses);
		}
		// Example: 10 poses at 4 per batch gives ceil(2.5) = 3 batches, and the last batch has
		// min(4, 10 - 8) = 2 poses.
		int batches = (int)System.Math.Ceiling((float)poses.Length * 1f / (float)posesPerBatch);
		for (int i = 0; i < Cameras.Count; i++)
		{
			BindLayers(i);
			for (int j = 0; j < batches; j++)
			{
				int first = posesPerBatch * j;
				int count = System.Math.Min(posesPerBatch, poses.Length - first);
				SharpDX.Toolkit.Graphics.RenderTarget2D renderTarget2D;
				if (valid)
				{
					renderTarget2D = RenderBatchShared(i, poses, first, count);
				}
				else
				{
					renderTarget2D = RenderBatchIndividually(i, poses, first, count);
				}
				// The row stride uses the batchCount field, not the local batches value, so each
				// camera owns a fixed block of rows. Example: with 2×2 tiles and batchCount 3,
				// camera 1 batch 2 lands on row 4*3*1 + 4*2 = 20.
				int row = TilesX * TilesY * batchCount * i + TilesX * TilesY * j;
				// The tiled target is cleared only before the first draw, so the rows from every
				// camera and batch remain in it until it is handed to Rig below.
				if (i == 0 && j == 0)
				{
					tiledRenderer.Clear();
				}
				tiledRenderer.DrawRow(renderTarget2D, row);
			}
		}
		sampler?.RunPoseEffect(poses.Length, GetOutput());
		Pipeline.adiw().obg();
		SharpDX.Toolkit.Graphics.Texture2DBase texture0 = tiledRenderer.GetTarget();
		Rig.afin(texture0);
		sampler?.DrawWeights(GetRigTarget());
	}

	private SharpDX.Toolkit.Graphics.RenderTarget2D RenderBatchShared(int cameraIndex, PoseStore[] poses, int first, int count)
	{
		SetupRenderState();
		Device.Clear((SharpDX.Color4)ClearColor);
		Pipeline.adjb(Cameras[cameraIndex].View, Cameras[cameraIndex].Projection, Cameras[cameraIndex].Position, Cameras[cameraIndex].Direction, cameraIndex, Cameras.Count);
		for (int i = 0; i < layerMasks.Length; i++)
		{
			// Each layer takes up to one grid of poses. With 4 tiles and count 6, layer 0 draws 4
			// poses, layer 1 draws 2, and layer 2 gets -2 and is skipped.
			int layerCount = System.Math.Min(TilesY * TilesX, count - i * TilesY * TilesX);
			if (layerCount <= 0)
			{
				continue;
			}
			Device.SetBlendState(layerBlendStates[i]);
			// Layer 0 relies on the clear above; each later layer starts with a fresh depth buffer
			// so it is not hidden by earlier layers.
			if (i > 0)
			{
				Device.Clear(ClearOptions.DepthBuffer, (SharpDX.Color4)new SharpDX.Color(0), 1f, 0);
			}
			int layerFirst = first + i * TilesY * TilesX;
			Pipeline.adjd(layerFirst, layerCount);
		}
		Pipeline.adje();
		int drawn = System.Math.Min(count, TilesY * TilesX);
		return AccumulationEffect.pif(ColorTarget, drawn);
	}

	private SharpDX.Toolkit.Graphics.RenderTarget2D RenderBatchIndividually(int cameraIndex, PoseStore[] poses, int first, int count)
	{
		SetupRenderState();
		// Only the color target is cleared here, so the depth buffer is cleared inside the loop
		// for every layer, including the first.
		Device.Clear(ClearOptions.Target, (SharpDX.Color4)ClearColor, 1f, 0);
		for (int i = 0; i < layerMasks.Length; i++)
		{
			Device.SetBlendState(layerBlendStates[i]);
			Device.Clear(ClearOptions.DepthBuffer, (SharpDX.Color4)new SharpDX.Color(0), 1f, 0);
			int layerFirst = first + i * TilesY * TilesX;
			for (int j = 0; j < TilesY; j++)
			{
				int rowFirst = layerFirst + j * TilesX;
				for (int k = 0; k < TilesX; k++)
				{
					int poseIndex = rowFirst + k;
					// Grid slots beyond this batch's poses are skipped.
					if (poseIndex >= first + count)
					{
						continue;
					}
					if (poses[poseIndex].Cameras != null)
					{
						// The pose's own camera overwrites the shared camera. It therefore stays
						// in effect for later poses that carry no camera.
						poses[poseIndex].Cameras[cameraIndex].CopyTo(Cameras[cameraIndex]);
					}
					if (poses[poseIndex].Appearance != null)
					{
						Pipeline.adjf(poses[poseIndex].Appearance);
					}
					evveTix.Optics.Camera camera = Cameras[cameraIndex];
					// Render state and blend state are set again before every pose, because the
					// calls for the previous pose come between the two.
					SetupRenderState();
					Device.SetBlendState(layerBlendStates[i]);
					Pipeline.adjb(camera.View, camera.Projection, camera.Position, camera.Direction, cameraIndex, Cameras.Count);
					Pipeline.adjd(poseIndex, 1);
					Pipeline.adje();
				}
			}
		}
		int drawn = System.Math.Min(count, TilesY * TilesX);
		return AccumulationEffect.pif(ColorTarget, drawn);
	}

	/// <summary>
	/// Builds the index texture that tells the rig which pose each tiled row and layer holds. For
	/// row = tiles * batch + k, the layer j entry is posesPerBatch * batch + tiles * j + k. For
	/// example, with 4 tiles and 16 poses per batch, batch 1 layer 2 tile 3 gives row 7 and pose 16
	/// + 8 + 3 = 27.
	/// </summary>
	public override void OnPrepare()
	{
		int height = ((SharpDX.Toolkit.Graphics.Texture)tiledRenderer.GetTarget()).Height;
		int[,] indices = new int[layerMasks.Length, height];
		for (int i = 0; i < batchCount; i++)
		{
			for (int j = 0; j < layerMasks.Length; j++)
			{
				for (int k = 0; k < TilesY * TilesX; k++)
				{
					int row = TilesY * TilesX * i + k;
					int poseIndex = posesPerBatch * i + TilesY * TilesX * j + k;
					indices[j, row] = poseIndex;
				}
			}
		}
		// The first camera's block of rows is repeated for each session camera, matching the
		// per-camera row offsets in DrawPoses. For camera 0 the copy onto itself changes nothing.
		int rowsPerCamera = batchCount * TilesX * TilesY;
		int targetRow = 0;
		for (int l = 0; l < GetSession().skz().Count; l++)
		{
			for (int m = 0; m < rowsPerCamera; m++)
			{
				for (int n = 0; n < layerMasks.Length; n++)
				{
					indices[n, targetRow] = indices[n, m];
				}
				targetRow++;
			}
		}
		// Layers 0 to 3 are packed into X, Y, Z and W, so this requires at least four layer masks.
		// The result is uploaded as an immutable texture one texel wide.
		SharpDX.Vector4[] rows = new SharpDX.Vector4[height];
		for (int r = 0; r < rows.Length; r++)
		{
			rows[r].X = indices[0, r];
			rows[r].Y = indices[1, r];
			rows[r].Z = indices[2, r];
			rows[r].W = indices[3, r];
		}
		SharpDX.Toolkit.Graphics.Texture2D texture0 = GraphicsExtensions.CreateTextureFromData(Device, 1, rows.Length, PixelFormats2.Rgba32Float, rows, TextureFlags.ShaderResource, ResourceUsage.Immutable);
		Pipeline.adiw().obg();
		SharpDX.Toolkit.Graphics.Texture2DBase weightTexture = Rig.afio(texture0);
		float[] weights = new float[CharacterCount];
		((SharpDX.Toolkit.Graphics.Texture)weightTexture).GetData(weights, 0, 0, false);
	}

	protected override SharpDX.Vector4 GetBlendMask()
	{
		return this.Identity[0];
	}

	/// <summary>
	/// Renders one camera's view on the same path choice as DrawPoses. It returns ColorTarget after
	/// the targets are reset, rather than the accumulated texture.
	/// </summary>
	protected override SharpDX.Toolkit.Graphics.Texture2DBase RenderView(int cameraIndex, PoseStore[] poses, int first, int count)
	{
		BindLayers(cameraIndex);
		UpdateRig();
		Pipeline.adiz(poses);
		if (MultiViewRenderer3.ValidatePoses(poses))
		{
			UploadPoses(poses);
			RenderBatchShared(cameraIndex, poses, first, count);
		}
		else
		{
			ReuploadPoses(poses);
			RenderBatchIndividually(cameraIndex, poses, first, count);
		}
		Device.ResetTargets();
		return ColorTarget;
	}

	/// <summary>
	/// Only the X component counts; index and the other components are ignored.
	/// </summary>
	protected override float ComputeWeight(SharpDX.Vector2 value, int index)
	{
		return value.X;
	}

	protected override float ComputeWeight(SharpDX.Vector4 value, int index)
	{
		return value.X;
	}
}
