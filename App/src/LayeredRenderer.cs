/*
 * Renders a set of poses into a tiled texture, one layer per camera, in chunks of batchSize poses.
 * DrawPoses picks the depth or color path from ValidatePoses, uploads the poses, renders each
 * chunk to a target and packs it as a row into arrayC, which is cleared at the first chunk; the
 * packed result is then applied to Rig. The depth path draws a whole chunk per camera with
 * instanced draws, while the color path draws one pose per tile so each pose can bring its own
 * camera and appearance. Tile grid sizes come from ComputeTilesX and ComputeTilesY.
 */
using System;
using cytaRia;
using evveTix.Optics;
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Renders batches of poses into tiled layers, one layer per camera.
/// </summary>
public sealed class LayeredRenderer : MultiViewRenderer3
{
    /// <summary>
    /// Poses per chunk in DrawPoses; the row offset passed to arrayC.DrawRow is the chunk number
    /// times this value.
    /// </summary>
    private readonly int batchSize;

    private readonly int numOfMipMapsMax;

    /// <summary>
    /// Helper that packs the rendered tiles into a single texture.
    /// </summary>
    private readonly TiledTextureRenderer arrayC;

    private readonly SharpDX.Direct3D11.ColorWriteMaskFlags[] colorWriteMask;

    /// <summary>
    /// Indexed by camera index in both render paths, so it needs at least one entry per camera in
    /// Cameras.
    /// </summary>
    private readonly BlendState[] blendStates;

    #region Dispose

    protected override void Dispose()
    {
        // The tiled renderer and each blend state are released before base.Dispose runs; blend
        // states go through SafeDispose one by one.
        arrayC.Dispose();
        foreach (var state in blendStates)
        {
            DisposableHelper.SafeDispose(state);
        }
        base.Dispose();
    }
    #endregion


    /// <summary>
    /// Gets preferred pixel buffer format.
    /// </summary>
    /// <param name="bpp">Number of channels.</param>
    protected override PixelFormat ChooseFormat(int bpp)
    {
        // One- and two-channel buffers both get a two-component 16-bit float format; wider buffers
        // get 16-bit float RGBA only when high precision is requested, otherwise 8-bit normalized
        // RGBA.
        if (bpp == 1)
        {
            return PixelFormats2.Rg16Float;
        }
        if (bpp == 2)
        {
            return PixelFormats2.Rg16Float;
        }
        if (GetRenderSettings().UseHighPrecision())
        {
            return PixelFormats2.Rgba16Float;
        }
        return PixelFormats2.Rgba8Unorm;
    }

    protected override int ComputeTilesX(int count)
    {
        // Columns of the tile grid for a tile count; together with ComputeTilesY the product
        // always equals the count, e.g. 128 gives 16 by 8 and 512 gives 32 by 16. Any count not
        // listed throws.
        switch (count)
        {
            case 1:
                return 1;
            case 8:
                return 4;
            case 16:
                return 4;
            case 32:
                return 8;
            case 64:
                return 8;
            case 128:
                return 16;
            case 256:
                return 16;
            case 512:
                return 32;
        }
        throw new ArgumentOutOfRangeException("count");
    }

    protected override int ComputeTilesY(int count)
    {
        // Rows, never more than the columns for the same count: 8 gives 2 rows against 4 columns,
        // 16 gives 4 by 4.
        switch (count)
        {
            case 1:
                return 1;
            case 8:
                return 2;
            case 16:
                return 4;
            case 32:
                return 4;
            case 64:
                return 8;
            case 128:
                return 8;
            case 256:
                return 16;
            case 512:
                return 16;
        }
        throw new ArgumentOutOfRangeException("count");
    }

    protected override void DrawPoses(PoseStore[] poses, PoseSampler sampler)
    {
        // True selects UploadPoses and instanced chunk rendering; false selects ReuploadPoses and
        // per-tile rendering.
        bool isDepth = ValidatePoses(poses);
        if (isDepth)
        {
            UploadPoses(poses);
        }
        else
        {
            ReuploadPoses(poses);
        }
        // Example: 10 poses with batchSize 4 give 3 chunks starting at 0, 4 and 8; the last one
        // holds min(4, 10 - 8) = 2 poses.
        int numChunks = (int)Math.Ceiling((float)poses.Length / batchSize);
        for (int i = 0; i < numChunks; i++)
        {
            int firstConfigurationIndex = batchSize * i;
            int batchSize2 = Math.Min(batchSize, poses.Length - firstConfigurationIndex);
            RenderTarget2D renderTarget;
            if (isDepth)
            {
                renderTarget = RenderDepthBatch(poses, firstConfigurationIndex, batchSize2);
            }
            else
            {
                renderTarget = RenderColorBatch(poses, firstConfigurationIndex, batchSize2);
            }
            int item = batchSize * i;
            // Clearing only before the first row keeps the rows already drawn by earlier chunks of
            // this call.
            if (i == 0)
            {
                arrayC.Clear();
            }
            arrayC.DrawRow(renderTarget, item);
        }
        if (sampler != null)
        {
            sampler.RunPoseEffect(poses.Length, GetOutput());
        }
        // Popped after all chunks and the sampler effect have run, before the packed result is
        // applied to the rig.
        Pipeline.GetStateStack().Pop();
        Texture2DBase result = arrayC.GetResult();
        Rig.Apply(result);
        if (sampler != null)
        {
            sampler.DrawWeights(GetRigTarget());
        }
    }

    private RenderTarget2D RenderDepthBatch(PoseStore[] poses, int firstIndex, int count)
    {
        SetupRenderState();
        Device.Clear((Color4)ClearColor);
        BindLayers(0);
        // Camera 0 opens the view; each later camera is added to the same view inside the loop
        // after its layer is bound.
        Pipeline.BeginView(Cameras[0].View, Cameras[0].Projection, Cameras[0].Position, Cameras[0].Direction, 0, Cameras.Count);
        for (int cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
        {
            if (cameraIndex > 0)
            {
                BindLayers(cameraIndex);
                Pipeline.AddView(Cameras[cameraIndex].View, Cameras[cameraIndex].Projection, Cameras[cameraIndex].Position, Cameras[cameraIndex].Direction, cameraIndex, Cameras.Count);
            }
            int layer = cameraIndex;
            // One instance per tile, capped at the grid size: with a 4 by 4 grid a chunk of 20
            // poses draws only 16.
            int tileCount = Math.Min(TilesY * TilesX, count);
            if (tileCount > 0)
            {
                Device.SetBlendState(blendStates[layer]);
                if (layer > 0)
                {
                    // Layers after the first clear only the depth buffer before drawing, so one
                    // camera's depth does not occlude another's.
                    Device.Clear(ClearOptions.DepthBuffer, (Color4)new Color(0), 1f, 0);
                }
                Pipeline.DrawInstances(firstIndex, tileCount);
            }
        }
        Pipeline.End();
        int total = Math.Min(count, TilesY * TilesX);
        return AccumulationEffect.Accumulate(ColorTarget, total);
    }

    private RenderTarget2D RenderColorBatch(PoseStore[] poses, int firstIndex, int count)
    {
        SetupRenderState();
        Device.Clear(ClearOptions.Target, (Color4)ClearColor, 1f, 0);
        for (int cameraIndex = 0; cameraIndex < Cameras.Count; cameraIndex++)
        {
            BindLayers(cameraIndex);
            int layer = cameraIndex;
            Device.SetBlendState(blendStates[layer]);
            Device.Clear(ClearOptions.DepthBuffer, (Color4)new Color(0), 1f, 0);
            for (int row = 0; row < TilesY; row++)
            {
                // Tiles are row-major: with TilesX 4 and firstIndex 8, row 1 column 2 maps to pose
                // 8 + 4 + 2 = 14.
                int rowStart = firstIndex + row * TilesX;
                for (int column = 0; column < TilesX; column++)
                {
                    int index = rowStart + column;
                    // Tiles past the chunk's last pose are left empty.
                    if (index < firstIndex + count)
                    {
                        if (poses[index].Cameras != null)
                        {
                            // Writes into the shared Cameras entry, so a later pose with null
                            // Cameras renders with the last camera copied; the appearance likewise
                            // stays until a pose sets a new one.
                            poses[index].Cameras[cameraIndex].CopyTo(Cameras[cameraIndex]);
                        }
                        if (poses[index].Appearance != null)
                        {
                            Pipeline.SetAppearance(poses[index].Appearance);
                        }
                        Camera camera = Cameras[cameraIndex];
                        // State is set again for each single-pose draw, each bracketed by its own
                        // BeginView and End.
                        SetupRenderState();
                        Device.SetBlendState(blendStates[layer]);
                        Pipeline.BeginView(camera.View, camera.Projection, camera.Position, camera.Direction, cameraIndex, Cameras.Count);
                        Pipeline.DrawInstances(index, 1);
                        Pipeline.End();
                    }
                }
            }
        }
        int total = Math.Min(count, TilesY * TilesX);
        return AccumulationEffect.Accumulate(ColorTarget, total);
    }

    protected override Vector4 GetColorWriteMask()
    {
        // Selects an Identity entry by the render settings' channel index.
        return Identity[GetRenderSettings().GetChannelIndex()];
    }

    protected override Texture2DBase RenderView(int camIndex, PoseStore[] poses, int firstConfigurationIndex, int cnt)
    {
        BindLayers(camIndex);
        UpdateRig();
        Pipeline.SetPoses(poses);
        // Same depth or color choice as DrawPoses, for one camera's bound layer and one range of
        // poses; ColorTarget is returned after Device.ResetTargets.
        if (ValidatePoses(poses))
        {
            UploadPoses(poses);
            RenderDepthBatch(poses, firstConfigurationIndex, cnt);
        }
        else
        {
            ReuploadPoses(poses);
            RenderColorBatch(poses, firstConfigurationIndex, cnt);
        }
        Device.ResetTargets();
        return ColorTarget;
    }

    protected override float ComputeWeight(Vector2 coordinate, int index)
    {
        // Picks a vector component by index: 0 is X, 1 is Y; any other index throws.
        switch (index)
        {
            case 0:
                return coordinate.X;
            case 1:
                return coordinate.Y;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    protected override float ComputeWeight(Vector4 coordinate, int index)
    {
        // Same mapping over four components, with 2 as Z and 3 as W.
        switch (index)
        {
            case 0:
                return coordinate.X;
            case 1:
                return coordinate.Y;
            case 2:
                return coordinate.Z;
            case 3:
                return coordinate.W;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
