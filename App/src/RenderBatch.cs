/*
 * Splits a batch of poses across several graphics devices, with one render pipeline per content
 * manager, and gathers their per-item results back into one weight array. Each pipeline gets its
 * own copy of the session. Every pipeline after the first also gets its own background and
 * foreground textures, which PrepareBatch refills from the main session's textures. PrepareBatch
 * also resizes the per-pipeline slices, so it runs before Evaluate whenever the item count
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX.Toolkit.Graphics;
using PixelFormat = SharpDX.Toolkit.Graphics.PixelFormat;

public sealed class RenderBatch : DeformerBase
{
	private readonly int initialCount;
	private int sessionCount;
	private readonly SharpDX.Toolkit.Content.ContentManager[] contentManagers;
	private readonly int batchSize;
	private readonly int[] tupleCounts;
	private readonly SessionSnapshot[] sharedSessions;
	private readonly RenderPipeline[] pipelines;

	private readonly PoseStore[][] poseBatches;
	private readonly double[][] weights;

	private readonly TextureBuffer[][] backgroundTextures;
	private readonly Texture2D[][] foregroundTextures;

	private readonly byte[][][] backgroundRawDataAry;
	private readonly byte[][][] foregroundRawDataAry;

	private readonly PixelFormat _pixelFormat;

	public RenderBatch(SessionSnapshot session,
		SharpDX.Toolkit.Content.ContentManager[] contentManagers,
		int cpuCoreCount,
		string[] targetPlyFile,
		int size) : base(session) {

		initialCount = size;
		sessionCount = size;
		this.contentManagers = contentManagers;

		if (GetSession().Foreground == null)
		{
			// With no foreground textures, depth video uses 32-bit float RGBA and other video uses
			// 8-bit BGRX. Otherwise the format matches the first foreground texture.
			_pixelFormat = GetSession().GetIsDepthVideo() ? PixelFormats2.Rgba32Float : PixelFormats2.Bgrx8Unorm;
		}
		else
		{
			_pixelFormat = GetSession().Foreground[0].Format;
		}

		// Items are split into equal slices, rounded up. For example, 10 items over 3 managers
		// gives slices of 4, so the last slice is only partly used.
		batchSize = (int)Math.Ceiling((double)size / contentManagers.Length);
		tupleCounts = new int[contentManagers.Length];
		sharedSessions = new SessionSnapshot[contentManagers.Length];
		pipelines = new RenderPipeline[contentManagers.Length];
		poseBatches = new PoseStore[contentManagers.Length][];
		weights = new double[contentManagers.Length][];
		backgroundTextures = new TextureBuffer[contentManagers.Length][];
		foregroundTextures = new Texture2D[contentManagers.Length][];
		backgroundRawDataAry = new byte[backgroundTextures.Length][][];
		foregroundRawDataAry = new byte[foregroundTextures.Length][][];

		for (int n = 0; n < contentManagers.Length; n++)
		{
			tupleCounts[n] = batchSize;
			sharedSessions[n] = session.CreateCopy();
			pipelines[n] = new RenderPipeline(sharedSessions[n], contentManagers[n], cpuCoreCount, targetPlyFile, tupleCounts[n]);
			poseBatches[n] = new PoseStore[tupleCounts[n]];
			weights[n] = new double[tupleCounts[n]];
			// The first pipeline works on the session's own textures. Device-local textures and
			// staging buffers are therefore made only for the other pipelines, and their index-0
			// entries stay null.
			if (n > 0)
			{
				var cameras = GetSession().GetCameras();
				backgroundTextures[n] = new TextureBuffer[cameras.Count];
				foregroundTextures[n] = new Texture2D[cameras.Count];
				backgroundRawDataAry[n] = new byte[cameras.Count][];
				foregroundRawDataAry[n] = new byte[cameras.Count][];
				GraphicsDevice device = GraphicsDeviceExtensions.GetGraphicsDevice(contentManagers[n]);
				for (int q = 0; q < cameras.Count; q++)
				{
					int width = cameras[q].ResolutionWidth;
					int height = cameras[q].ResolutionHeight;
					backgroundTextures[n][q] = new TextureBuffer(device, width, height, _pixelFormat, null);
					foregroundTextures[n][q] = GraphicsExtensions.CreateTextureArray(device, width, height, _pixelFormat, TextureFlags.ShaderResource, 1, SharpDX.Direct3D11.ResourceUsage.Dynamic);
					int bytesPerPixel;
					// Staging buffers hold width × height × bytes per pixel; for example,
					// 1920×1080 at 4 bytes is 8,294,400 bytes. Any other pixel format throws.
					if (_pixelFormat == PixelFormats2.Rgba8Unorm || _pixelFormat == PixelFormats2.Bgrx8Unorm || _pixelFormat == PixelFormats2.R32Float)
					{
						bytesPerPixel = 4;
					}
					else if (_pixelFormat == PixelFormats2.Rgba32Float)
					{
						bytesPerPixel = 16;
					}
					else
					{
						throw new NotSupportedException();
					}
					int byteCount = width * height * bytesPerPixel;
					backgroundRawDataAry[n][q] = new byte[byteCount];
					foregroundRawDataAry[n][q] = new byte[byteCount];
				}
			}
		}
		SetEnabled(true);
	}

	public bool IsActive()
	{
		return pipelines[0].CheckReady();
	}

	public void SetEnabled(bool enabled)
	{
		for (int i = 0; i < pipelines.Length; i++)
		{
			pipelines[i].SetEnabled(enabled);
		}
	}

	public int GetPrimaryCount()
	{
		return pipelines[0].GetFrameCount();
	}

	public int GetPrimaryLimit()
	{
		return pipelines[0].GetDroppedCount();
	}

	protected override void DisposeResources()
	{
		// Index 0 of both texture arrays is skipped because it was never allocated.
		IEnumerable<IDisposable> disposables = pipelines.Cast<IDisposable>()
			.Concat<IDisposable>(backgroundTextures.Skip(1).SelectMany(textures => textures))
			.Concat<IDisposable>(foregroundTextures.Skip(1).SelectMany(textures => textures));
		foreach (IDisposable disposable in disposables)
		{
			disposable.Dispose();
		}
		base.DisposeResources();
	}

	public void SetItems(PoseStore[] items)
	{
		// A single item goes straight to the first pipeline without touching the slice buffers.
		if (items.Length == 1)
		{
			pipelines[0].SubmitFrames(items);
			return;
		}
		// c walks the input, e picks the pipeline and h the slot in its slice. Once the input runs
		// out, no further pipelines are submitted to.
		for (int c = 0, e = 0; e < contentManagers.Length && c < items.Length; e++)
		{
			for (int h = 0; h < poseBatches[e].Length && c < items.Length; c++, h++)
			{
				poseBatches[e][h] = items[c];
			}
			pipelines[e].SubmitFrames(poseBatches[e]);
		}
	}

	public void AccumulateValues(double[] values)
	{
		if (values.Length == 1)
		{
			pipelines[0].SubmitTimestamps(values);
			return;
		}
		for (int c = 0, e = 0; e < contentManagers.Length && c < values.Length; e++)
		{
			// Each slice is zeroed before its pipeline writes into it. Results are then added to
			// values rather than assigned, so callers get sums on top of what values already held.
			Array.Clear(weights[e], 0, weights[e].Length);
			pipelines[e].SubmitTimestamps(weights[e]);
			for (int h = 0; h < weights[e].Length && c < values.Length; c++, h++)
			{
				values[c] += weights[e][h];
			}
		}
	}

	public override void Evaluate(PoseStore[] inputPoses, double[] outputWeights)
	{
		SetItems(inputPoses);
		AccumulateValues(outputWeights);
	}

	public override Texture2DBase GetOutputTexture()
	{
		return pipelines[0].GetOutputTexture();
	}

	private void ResizeBatches(int count)
	{
		if (count > 1 && count != sessionCount)
		{
			sessionCount = count;
			// Uses the same rounded-up split as the constructor. A count of 1, or an unchanged
			// count, keeps the current buffers, since single items bypass the slices.
			int size = (int)Math.Ceiling((double)sessionCount / contentManagers.Length);
			for (int e = 0; e < contentManagers.Length; e++)
			{
				tupleCounts[e] = size;
				poseBatches[e] = new PoseStore[tupleCounts[e]];
				weights[e] = new double[tupleCounts[e]];
			}
		}
	}

	public void ApplyToBatches(SessionSnapshot session, ExpansionLevels levels, int index)
	{
		foreach (RenderPipeline pipeline in pipelines)
		{
			pipeline.ProcessFrame(session, levels, index);
		}
	}

	public override void PrepareBatch(int count)
	{
		base.PrepareBatch(count);
		ResizeBatches(count);
		// c advances by a full slice each pass, so the last pipeline with work gets only the
		// remainder: a count of 10 with slices of 4 gives 4, 4 and 2.
		for (int c = 0, e = 0; e < contentManagers.Length && c < count; e++)
		{
			sharedSessions[e].CopyFrom(GetSession());
			if (e > 0)
			{
				GraphicsDeviceExtensions.GetGraphicsDevice(contentManagers[e]);
				for (int h = 0; h < GetSession().GetCameras().Count; h++)
				{
					// Textures are recopied on every batch so the extra devices see the main
					// session's current background and foreground.
					CopyTexture(GetSession().Background[h], backgroundTextures[e][h], ref backgroundRawDataAry[e][h]);
					CopyTexture(GetSession().Foreground[h], foregroundTextures[e][h], ref foregroundRawDataAry[e][h]);
				}
				// After CopyFrom, the session copy is pointed at this pipeline's own device-local
				// textures.
				sharedSessions[e].Background = backgroundTextures[e];
				sharedSessions[e].Foreground = foregroundTextures[e];
			}
			int batchCount = Math.Min(tupleCounts[e], count - c);
			pipelines[e].PrepareBatch(batchCount);
			c += tupleCounts[e];
		}
	}

	private void CopyTexture(Texture2DBase source, Texture2DBase target, ref byte[] buffer)
	{
		// Texture data passes through the preallocated byte buffer: it is read from the source,
		// then written to the target.
		source.GetData<byte>(buffer, 0, 0, false);
		target.SetData<byte>(buffer, 0, 0, null);
	}

	private void CopyTexture(TextureBuffer source, TextureBuffer target, ref byte[] buffer)
	{
		// Texture buffers hand over their pixel data directly, so the staging buffer is not used
		// here.
		target.SetPixelData(source.GetPixelData());
	}
}
