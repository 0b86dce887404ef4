using System;

public sealed class ImportedMeshData
{
    public evveTix.CharacterAnimation.ImportedSkinnedVertex[] Vertices;
    public SharpDX.Toolkit.Graphics.Texture2D Texture;
    public string Title;
    public SharpDX.Direct3D11.CullMode Culling = SharpDX.Direct3D11.CullMode.None;

    public override string ToString()
    {
        return base.ToString() + " Tag=" + Title + ResourceStrings4.GetString(-194571940);
    }
}
