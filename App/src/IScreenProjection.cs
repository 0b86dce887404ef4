/// <summary>
/// Maps points between 3D space and 2D screen or viewport coordinates, including unprojection at a
/// given depth; the Try methods return nullable results, and two of them offset or scale a 2D point
/// by a value.
/// </summary>
public interface IScreenProjection
{
    SharpDX.Vector3 ProjectPoint(SharpDX.Vector3 point);
    SharpDX.Vector3 UnprojectPoint(SharpDX.Vector3 point);
    SharpDX.Vector2? TryProjectToScreen(SharpDX.Vector3 point);
    SharpDX.Vector2? TryProjectToViewport(SharpDX.Vector3 point);
    SharpDX.Vector3? TryUnprojectScreen(SharpDX.Vector2 point, float depth);
    SharpDX.Vector3? TryUnprojectDepth(SharpDX.Vector2 point, float depth);
    SharpDX.Vector2? TryOffsetPoint(SharpDX.Vector2 point, float value);
    SharpDX.Vector2? TryScalePoint(SharpDX.Vector2 point, float value);
}
