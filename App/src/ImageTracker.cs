using System;
using SharpDX;
using SharpDX.Toolkit.Graphics;

/// <summary>
/// Plain stand-in for the GPU marker tracker: it keeps the marker colour and runs no GPU pass, so
/// a marker position found on a video texture is returned as it came.
/// </summary>
internal sealed class ImageTracker : IDisposable
{
    private Color markerColor;

    public void SetMarkerColor(Color color)
    {
        markerColor = color;
    }

    public Vector2 MapDisplayToVideo(Texture2DBase videoTexture, Vector2 position)
    {
        return position;
    }

    public void Dispose()
    {
    }
}
