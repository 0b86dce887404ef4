using System;
using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// RenderPipeline's standard pose renderer: draws each pose of a batch into its own size x size
/// tile and scores the tiles against the camera images. Plain stand-in: no device, it draws
/// nothing, leaves the error samples as they are and shows no texture.
/// </summary>
internal sealed class PoseRenderer : IDisposable
{
    private readonly int size;

    private SessionSnapshot session;

    private bool precomputed;

    private int poseCount;

    public PoseRenderer(SessionSnapshot session, ContentManager content, int size, bool precomputed, int poseCount, string[] names)
    {
        this.session = session;
        this.size = size;
        this.precomputed = precomputed;
        this.poseCount = poseCount;
    }

    public bool GetPrecomputed()
    {
        return precomputed;
    }

    public void SetPrecomputed(bool value)
    {
        precomputed = value;
    }

    public int Width2()
    {
        return size;
    }

    public int Height()
    {
        return size;
    }

    /// <summary>
    /// Takes the session whose cameras and images the next batches are drawn against.
    /// </summary>
    public void SetSession(SessionSnapshot value)
    {
        session = value;
    }

    /// <summary>
    /// Readies the renderer for batches of count poses.
    /// </summary>
    public void PrepareBatch(int count)
    {
        poseCount = count;
    }

    public void RenderPoseSet(PoseStore[] poses)
    {
    }

    public void ApplyErrorSamples(double[] values)
    {
    }

    public Texture2DBase GetOutputTexture()
    {
        return null;
    }

    public void Dispose()
    {
    }
}
