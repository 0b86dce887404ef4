/// <summary>
/// How <see cref="BodyCloudBuilder"/> sizes a vertex's blob: from the distance to its ring
/// neighbours or from the area of the triangles around it.
/// </summary>
public enum SamplingMode
{
    NeighborDistance,
    TriangleArea
}
