using System;
using System.Collections.Generic;

public interface ISkeletonRenderer : IDisposable
{
    void SetBoneVisible(int bone, bool visible);
    void Render(Dictionary<int, SharpDX.Vector4[]> positions, Dictionary<int, SharpDX.Vector4[]> colors, Dictionary<int, ImageSampling.ResampleGrid> grids, int frame);
    void SetWireframe(bool wireframe);
}
