/// <summary>
/// Marks a renderable drawn in the depth layer: in edit mode it is drawn after the depth buffer is
/// cleared, on top of the scene.
/// </summary>
public interface DepthLayerMarker
{
}
