/// <summary>
/// How <see cref="BodyCloudBuilder"/> fills the surface between vertices: large triangles
/// subdivided first, by quads, or by triangles.
/// </summary>
public enum SymmetryMode
{
    Subdivide,
    Quads,
    Triangles
}
