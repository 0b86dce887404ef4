using SharpDX.Toolkit.Content;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// The depth cloud's sample source: renders every camera of the session into one GPU sample
/// buffer, camera c owning samples GetIndices()[c] to GetIndices()[c + 1]. Plain stand-in: no
/// device, so it gathers no samples, holds no buffer and shows no texture.
/// </summary>
internal sealed class MultiCameraRenderer : IRenderTarget
{
    private readonly uint[] indices;

    public MultiCameraRenderer(SessionSnapshot session, ContentManager content)
    {
        indices = new uint[session.GetCameras().Count + 1];
    }

    public int GetCount()
    {
        return 0;
    }

    public void Begin()
    {
    }

    public void SetVisible(bool visible)
    {
    }

    public void Flush()
    {
    }

    public Buffer GetBuffer()
    {
        return null;
    }

    public void Release()
    {
    }

    public Texture2DBase GetTexture()
    {
        return null;
    }

    public int GetIndexCount()
    {
        return 0;
    }

    public int GetIndexOffset()
    {
        return 0;
    }

    public uint[] GetIndices()
    {
        return indices;
    }
}
