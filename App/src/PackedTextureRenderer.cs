/*
 * Renders batches of poses from several cameras into a tiled color target and packs the results
 * into one full-resolution texture handed to Rig. DrawPoses splits poses into batches of
 * _numImages, renders each by one of two paths chosen by ValidatePoses, resolves it and draws it
 * into _fullRes at an offset. Within a batch, poses fill write-mask slots of TilesX by TilesY
 * tiles, with one blend state per camera and slot. OnPrepare builds a lookup texture of which pose
 * lands in each tile.
 */
using System;
using cytaRia;
using evveTix.Optics;
using SharpDX;
using SharpDX.Toolkit.Graphics;

public sealed class PackedTextureRenderer : MultiViewRenderer3
{
    /// <summary>
    /// Poses per batch in DrawPoses; OnPrepare's pose-index arithmetic uses the same stride.
    /// </summary>
    private readonly int _numImages;
    private readonly int _numPasses;
    private readonly TiledTextureRenderer _fullRes;
    /// <summary>
    /// Only its sizes are read: GetLength(1) is the slot count per camera.
    /// </summary>
    private readonly SharpDX.Direct3D11.ColorWriteMaskFlags[,] _writeMasks;
    /// <summary>
    /// Indexed by camera, then slot; every element is disposed in Dispose.
    /// </summary>
    private readonly BlendState[,] blendStates;

    protected override void Dispose()
    {
        _fullRes.Dispose();
        foreach (BlendState state in blendStates)
            DisposableHelper.SafeDispose(state);
        base.Dispose();
    }

    protected override PixelFormat ChooseFormat(int bitDepth)
    {
        // Only 1 and 2 are accepted: 1 gives a two-channel half-float format, 2 a four-channel one
        // whose precision follows the setting.
        if (bitDepth == 1)
            return PixelFormats2.Rg16Float;
        if (bitDepth == 2)
        {
            if (GetSettings().GetHighPrecision())
                return PixelFormats2.Rgba16Float;
            else
                return PixelFormats2.Rgba8Unorm;
        }
        throw new ArgumentOutOfRangeException();
    }

    protected override int ComputeTilesX(int depthBits)
    {
        // With ComputeTilesY this gives the grid: 1 bit 1x1, 8 gives 2x2, 16 gives 4x2, 32 gives
        // 4x4, 64 gives 8x4, 128 gives 8x8, 256 gives 16x8, 512 gives 16x16; other values such as
        // 4 or 24 throw NotSupportedException.
        if (depthBits <= 32)
        {
            if (depthBits <= 8)
            {
                if (depthBits == 1)
                    return 1;

                if (depthBits == 8)
                    return 2;
            }
            else
            {
                switch (depthBits)
                {
                    case 16:
                        return 4;
                    case 32:
                        return 4;
                }
            }
        }
        else
        {
            switch (depthBits)
            {
                case 64:
                    return 8;
                case 128:
                    return 8;
                case 256:
                    return 16;
                case 512:
                    return 16;
            }
        }

        throw new NotSupportedException();
    }

    protected override int ComputeTilesY(int depthBits)
    {
        if (depthBits <= 32)
        {
            if (depthBits <= 8)
            {
                if (depthBits == 1)
                    return 1;

                if (depthBits == 8)
                    return 2;
            }
            else
            {
                switch (depthBits)
                {
                    case 16:
                        return 2;
                    case 32:
                        return 4;
                }
            }
        }
        else
        {
            switch (depthBits)
            {
                case 64:
                    return 4;
                case 128:
                    return 8;
                case 256:
                    return 8;
                case 512:
                    return 16;
            }
        }

        throw new NotSupportedException();
    }

    protected override void DrawPoses(PoseStore[] poses, PoseSampler sampler)
    {
        // The same check picks both the upload method and the render path for every batch.
        bool isIntegerData = ValidatePoses(poses);
        if (isIntegerData)
            UploadPoses(poses);
        else
            ReuploadPoses(poses);

        // Batch count rounds up: 100 poses with _numImages 64 give two batches, from 0 with 64
        // poses and from 64 with 36.
        int num1 = (int)Math.Ceiling((float)poses.Length / (float)_numImages);
        for (int index1 = 0; index1 < num1; index1++)
        {
            int start = _numImages * index1;
            int count = Math.Min(_numImages, poses.Length - start);
            RenderTarget2D source;
            if (isIntegerData)
                source = RenderIntegerVideo(poses, start, count);
            else
                source = RenderFp(poses, start, count);
            // Each batch lands TilesX*TilesY tiles further on; clearing only before the first
            // batch keeps earlier ones. With no poses nothing is cleared.
            int offset = TilesX * TilesY * index1;
            if (index1 == 0)
                _fullRes.Clear();
            _fullRes.DrawRow(source, offset);
        }
        // The optional sampler runs its pose effect on the output before the queue is flushed and
        // the target handed to Rig.
        if (sampler != null)
            sampler.RunPoseEffect(poses.Length, GetOutput());
        Pipeline.GetQueue().Flush();
        Texture2DBase outputTexture = _fullRes.GetTarget();
        Rig.SetSource(outputTexture);
        if (sampler != null)
            sampler.DrawWeights(GetRigTarget());
    }

    private RenderTarget2D RenderIntegerVideo(PoseStore[] poses, int start, int count)
    {
        SetupRenderState();
        Device.Clear((Color4)ClearColor);
        BindLayers(0);
        // Camera 0 opens the view outside the loop; later cameras rebind layers and switch with
        // NextView inside one draw.
        Pipeline.BeginView(Cameras[0].View, Cameras[0].Projection, Cameras[0].Position, Cameras[0].Direction, 0, Cameras.Count);
        for (int index = 0; index < Cameras.Count; ++index)
        {
            if (index > 0)
            {
                BindLayers(index);
                Pipeline.NextView(Cameras[index].View, Cameras[index].Projection, Cameras[index].Position, Cameras[index].Direction, index, Cameras.Count);
            }
            for (int index1 = 0; index1 < _writeMasks.GetLength(1); ++index1)
            {
                // Poses fill slots in order: with 16 tiles and count 40 the slots get 16, 16 and
                // 8, and any further slot is skipped.
                int numImages = Math.Min(TilesX * TilesY, count - index1 * TilesX * TilesY);
                if (numImages > 0)
                {
                    Device.SetBlendState(blendStates[index, index1]);
                    if (index1 > 0 || index > 0)
                        Device.Clear(ClearOptions.DepthBuffer, (Color4)new Color(0), 1f, 0);
                    int startImage = start + index1 * TilesX * TilesY;
                    Pipeline.DrawRange(startImage, numImages);
                }
            }
        }
        Pipeline.EndDraw();
        // Resolve width is the tiles used in one slot, at most TilesX*TilesY: 40 poses on 16 tiles
        // give 16.
        int width = Math.Min(count, TilesX * TilesY);
        return AccumulationEffect.Resolve(ColorTarget, width);
    }

    private RenderTarget2D RenderFp(PoseStore[] poses, int start, int count)
    {
        SetupRenderState();
        Device.Clear(ClearOptions.Target, (Color4)ClearColor, 1f, 0);
        for (int index = 0; index < Cameras.Count; ++index)
        {
            BindLayers(index);
            for (int y = 0; y < _writeMasks.GetLength(1); ++y)
            {
                Device.SetBlendState(blendStates[index, y]);
                Device.Clear(ClearOptions.DepthBuffer, (Color4)new Color(0), 1f, 0);
                // Pose index is laid out by write-mask slot, then row and column of the grid; every
                // camera draws the same poses.
                int num1 = start + y * TilesX * TilesY;
                for (int x = 0; x < TilesY; ++x)
                {
                    int num2 = num1 + x * TilesX;
                    for (int width = 0; width < TilesX; ++width)
                    {
                        int num3 = num2 + width;
                        if (num3 < start + count)
                        {
                            // A pose's own cameras and appearance, when present, replace the
                            // shared ones; otherwise earlier values stay in effect.
                            if (poses[num3].Cameras != null)
                                poses[num3].Cameras[index].CopyTo(Cameras[index]);
                            if (poses[num3].Appearance != null)
                                Pipeline.SetAppearance(poses[num3].Appearance);
                            Camera depthCamera = Cameras[index];
                            // Each pose gets its own view and DrawRange, with the slot's blend
                            // state applied again after SetupRenderState.
                            SetupRenderState();
                            Device.SetBlendState(blendStates[index, y]);
                            Pipeline.BeginView(depthCamera.View, depthCamera.Projection, depthCamera.Position, depthCamera.Direction, index, Cameras.Count);
                            Pipeline.DrawRange(num3, 1);
                            Pipeline.EndDraw();
                        }
                    }
                }
            }
        }
        int width1 = Math.Min(count, TilesX * TilesY);
        return AccumulationEffect.Resolve(ColorTarget, width1);
    }

    protected override Vector4 GetBackgroundValue()
    {
        // Fill mode 0 selects Identity[0]; any other mode selects Identity[2].
        if (GetSettings().GetFillMode() != 0)
            return Identity[2];

        return Identity[0];
    }

    protected override Texture2DBase RenderView(int viewIndex, PoseStore[] poses, int start, int count)
    {
        // Same path choice as DrawPoses for one range, but it returns ColorTarget itself after
        // resetting targets.
        BindLayers(viewIndex);
        UpdateRig();
        Pipeline.SetPoses(poses);
        if (ValidatePoses(poses))
        {
            UploadPoses(poses);
            RenderIntegerVideo(poses, start, count);
        }
        else
        {
            ReuploadPoses(poses);
            RenderFp(poses, start, count);
        }
        Device.ResetTargets();
        return ColorTarget;
    }

    protected override float ComputeWeight(Vector2 val, int codec)
    {
        return val.X;
    }

    protected override float ComputeWeight(Vector4 val, int codec)
    {
        // Codec 0 reads X and codec 1 reads Z; other codecs throw.
        if (codec == 0)
            return val.X;
        if (codec == 1)
            return val.Z;

        throw new ArgumentOutOfRangeException();
    }

    public override void OnPrepare()
    {
        Vector4[] values = new Vector4[_fullRes.GetTarget().Height];
        // One column per camera-and-slot pair, one row per tile across passes, holding the pose
        // drawn there. With 16 tiles and _numImages 64, pass 1, slot 2, tile 3 fills row 19 with
        // 64 + 32 + 3 = 99.
        int[,] numArray1 = new int[_writeMasks.GetLength(0) * _writeMasks.GetLength(1), _fullRes.GetTarget().Height];
        for (int index1 = 0; index1 < _numPasses; ++index1)
        {
            for (int index2 = 0; index2 < GetSettings().GetViews().Count; ++index2)
            {
                for (int index3 = 0; index3 < _writeMasks.GetLength(1); ++index3)
                {
                    for (int index4 = 0; index4 < TilesX * TilesY; ++index4)
                    {
                        int index5 = TilesX * TilesY * index1 + index4;
                        int num = _numImages * index1 + TilesX * TilesY * index3 + index4;
                        numArray1[index2 * _writeMasks.GetLength(1) + index3, index5] = num;
                    }
                }
            }
        }
        // Only the first four columns are packed into the X, Y, Z and W channels of each row.
        for (int index = 0; index < values.Length; ++index)
        {
            values[index].X = numArray1[0, index];
            values[index].Y = numArray1[1, index];
            values[index].Z = numArray1[2, index];
            values[index].W = numArray1[3, index];
        }
        Texture2D albedo = GraphicsExtensions.CreateTextureFromData(Device, 1, values.Length, PixelFormats2.Rgba32Float, values, TextureFlags.ShaderResource, SharpDX.Direct3D11.ResourceUsage.Immutable);
        // Flushed before Rig evaluates the lookup texture; the result is read back as one float
        // per character.
        Pipeline.GetQueue().Flush();
        Texture2DBase source = Rig.Evaluate(albedo);
        float[] destination = new float[CharacterCount];
        source.GetData(destination, 0, 0, false);
    }
}
